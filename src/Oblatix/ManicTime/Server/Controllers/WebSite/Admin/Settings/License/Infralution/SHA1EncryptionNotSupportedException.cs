/*
 * Defines an exception for unsupported SHA1 encryption, with the usual constructors passing the
 * message and inner exception to Exception.
 */
using System;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
	public class SHA1EncryptionNotSupportedException : Exception
	{
		public SHA1EncryptionNotSupportedException()
		{
		}

		public SHA1EncryptionNotSupportedException(string message) : base(message)
		{
		}

		public SHA1EncryptionNotSupportedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
