/*
 * Turns a .NET exception into a Java Throwable, which in the Android binding is also a
 * System.Exception.
 */
using System;
using Java.Lang;

namespace WorkingTimer.AndroidCommon.Implementations {
    public class AndroidExceptionConvertor : Monitoring.IExceptionConvertor
    {
        public System.Exception From(System.Exception ex) {
            return Throwable.FromException(ex);
        }
    }
}
