using System;
using WorkingTimer.Monitoring;

namespace WorkingTimer.Monitoring
{
    /// <summary>
    /// Используется для исключений которые не надо отправлять на сервер
    /// </summary>
    public class IgnoreExceptionConvertor : IExceptionConvertor
    {
        /// <summary>
        /// Returns the exception unchanged.
        /// </summary>
        public Exception From(Exception ex)
        {
            return ex;
        }
    }
}
