/*
 * Reports cancellation when the exception or any nested inner exception is a task or operation
 * cancellation.
 */
using System;
using System.Threading.Tasks;

namespace MFGInterop
{
	public static class ExceptionExtensions
	{
		public static bool IsCanceled(this Exception ex)
		{
			bool isCanceled = ex is TaskCanceledException || ex is OperationCanceledException;
			if (ex.InnerException == null)
				return isCanceled;

			return isCanceled || IsCanceled(ex.InnerException);
		}
	}
}
