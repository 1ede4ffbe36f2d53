/*
 * Exception carrying a ComErrCodes value and an optional cause, kept in its own field instead of
 * InnerException; the one-argument constructor stores null.
 */
using System;

namespace ElteBex {
	
	public class ComException : Exception
	{
		private ComErrCodes rc;
		private Exception e;
		
		public ComException(ComErrCodes rc, Exception e) {
			this.rc = rc;
			this.e = e;
		}
		
		public ComException(ComErrCodes rc) : this(rc, null) {
		}
		
		public		ComErrCodes getComErrCode() {
			return rc;
		}

		public Exception getOptionalException() {
			return e;
		}
	}
}
