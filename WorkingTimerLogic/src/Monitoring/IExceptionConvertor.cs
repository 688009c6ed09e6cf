/*
 * Contract that maps one exception to another exception, which is returned in its place.
 */
using System;

namespace WorkingTimer.Monitoring
{
	public interface IExceptionConvertor
	{
		Exception From(Exception ex);
	}
}
