using System;

namespace Alvotor.AppCtrl.Control4.Tools
{
    public static class Tools
    {
        /// <summary>
        /// TCP port of the video library on a controller, used when a request names none.
        /// </summary>
        public const Int32 TCP_PORT = 8750;
    }
}
