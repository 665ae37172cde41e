using System;

namespace Quarelix.Core.Utils
{
    public static class IDisposableEx
    {
        /// <summary>
        /// Disposes obj when it is not null and returns null, so that
        /// <c>field = IDisposableEx.Dispose(field)</c> clears the field.
        /// </summary>
        public static T Dispose<T>(T obj) where T : class, IDisposable
        {
            if (obj != null)
                obj.Dispose();
            return null;
        }
    }
}
