/*
 * Resolves external XML resources only from local files: an existing path is opened for reading,
 * anything else yields an empty stream, and credentials are ignored.
 */
using System;
using System.IO;
using System.Xml;

namespace SydaVio.Helpers
{
	public class XmlDummyResolver : XmlResolver
	{
		public override System.Net.ICredentials Credentials
		{
			set
			{
			}
		}

		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
		{
			return File.Exists(absoluteUri.LocalPath) ? File.OpenRead(absoluteUri.LocalPath) : (Stream)new MemoryStream();
		}
	}
}
