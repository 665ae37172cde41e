namespace Quarelix.Core.UI
{
    /// <summary>An element of a standard message box, used as an anchor or to be moved.</summary>
    public enum MBElement
    {
        MessageText,
        Icon,
        Button1,
        Button2,
        Button3,
        CenterButton,
        LeftmostButton,
        RightmostButton,
        ClientArea
    }

    /// <summary>Horizontal alignment of a custom control against its anchor.</summary>
    public enum MBHAlign
    {
        Left,
        Center,
        Right
    }

    /// <summary>Vertical placement of a custom control against its anchor.</summary>
    public enum MBVPlacement
    {
        Above,
        Below,
        InlineTop,
        InlineBottom,
        InlineCenter
    }

    /// <summary>Where a message box is centred.</summary>
    public enum MessageBoxCenterOn
    {
        Cursor,
        CursorCaption,
        PrimaryScreen,
        ScreenFromCursor,
        ParentWindow
    }
}
