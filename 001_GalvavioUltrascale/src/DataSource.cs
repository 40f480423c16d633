using System;
using System.IO;
using System.Collections;
using System.ComponentModel;

namespace Galvavio.Ultrascale
{
	/// <summary>
	/// Represents any data source instance that is expected to provide XSL-FO data to the server.  
	/// </summary>
	public interface IDataSource
	{
		/// <summary>
		/// Method that should return a content of the data source.
		/// </summary>
		Stream GetData();

		/// <summary>
		/// Method that specifies the type of the data.
		/// </summary>
		Engine.InputFormat GetDataFormat();
	}

	/// <summary>
	/// Used internally by the rendering APIs.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public interface IXslTransform
	{
		/// <summary>
		/// Returns XML Stream.
		/// </summary>
		/// <param name="xml">Stream.</param>
		/// <param name="xslFilePath">XSL File Path.</param>
		/// <param name="parameters">HashTable of name-valu pairs.</param>
		/// <returns>Returns XML Stream.</returns>
		System.IO.Stream Run(System.IO.Stream xml,  String xslFilePath, Hashtable parameters);

		/// <summary>
		/// Returns XML Stream.
		/// </summary>
		/// <param name="xml">Stream.</param>
		/// <param name="xmlResolver">XMLResolver</param>
		/// <param name="xslFilePath">XSL File Path.</param>
		/// <param name="parameters">HashTable of name-valu pairs.</param>
		/// <returns>Returns XML Stream.</returns>
		System.IO.Stream Run(System.IO.Stream xml, System.Xml.XmlResolver xmlResolver,  String xslFilePath, Hashtable parameters); 

		/// <summary>
		/// Returns XML Stream.
		/// </summary>
		/// <param name="xml">Stream.</param>
		/// <param name="xslStream">XSL Stream.</param>
		/// <param name="parameters">HashTable of name-valu pairs.</param>
		/// <returns>Returns XML Stream.</returns>
		System.IO.Stream Run(System.IO.Stream xml, System.IO.Stream xslStream, Hashtable parameters);

		/// <summary>
		/// Returns XML Stream.
		/// </summary>
		/// <param name="xml">Stream.</param>
		/// <param name="xmlResolver">XMLResolver</param>
		/// <param name="xslStream">XSL Stream.</param>
		/// <param name="xslResolver">XSLResolver</param>
		/// <param name="parameters">HashTable of name-valu pairs.</param>
		/// <returns>Returns XML Stream.</returns>
		System.IO.Stream Run(System.IO.Stream xml, System.Xml.XmlResolver xmlResolver, System.IO.Stream xslStream, System.Xml.XmlResolver xslResolver, Hashtable parameters);
	}
	/// <summary>
	/// Supported language codes.
	/// </summary>
	public enum Language
	{ 
		/// <summary>
		/// English language.
		/// </summary>
		English = 0,
		/// <summary>
		/// French language.
		/// </summary>
		French,
		/// <summary>
		/// German language.
		/// </summary>
		German
	}


	/// <summary>
	/// Represents the possible log levels, which can be configured by the user using the configuration tag.
	/// </summary>
	public enum LogLevel 
	{
		/// <summary>
		/// Logging turned off.
		/// </summary>
		None = 0,
		/// <summary>
		/// Only error messages are logged.
		/// </summary>
		Errors = 1,
		/// <summary>
		/// Without trace messages. Default setting.
		/// </summary>
		ErrorsAndWarnings = 2,
		/// <summary>
		/// Logging take place, but trace messages not.
		/// </summary>
		AllExceptTrace = 3,
		/// <summary>
		/// Debugging mode. Messages of all types are logged.
		/// </summary>
		All = 4
	}

	/// <summary>
	/// Used internally.
	/// </summary>
	public interface IServerNotificationEvents 
	{
		/// <summary>
		/// Event handler routine - traceing.
		/// </summary>
		void OnLogMessage(Engine.LogMessageType type, string message);
		/// <summary>
		/// Event handler routine - progress notification.
		/// </summary>
		void OnProgress(float progress);
	}
}
