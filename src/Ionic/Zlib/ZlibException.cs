namespace Ionic.Zlib {
using System;
using Evrinex;

	/// <summary>
	/// Represents a Zlib exception. 
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("ebc25cf6-9120-4283-b972-0e5520d0000E")]
	class ZlibException : System.Exception
	{
		/// <summary>
		/// The ZlibException class captures exception information generated 
		/// by the Zlib library.
		/// </summary>
		internal ZlibException() {}

		/// <summary>
		/// This ctor constructs a new ZlibException, given just the error message. 
		/// </summary>
		/// <param name="s">The error message for the exception.</param>
		internal ZlibException(String s) : base(s)
		{}
	}
}
