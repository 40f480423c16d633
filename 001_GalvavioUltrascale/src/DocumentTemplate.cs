/*
 * Base data for document templates: a parameter table, a language ID that defaults to empty, and
 * the obsolete XsltParameters that Engine folds into Parameters before a render.
 * ServerDocumentTemplate only adds an ID. Engine's preprocessing transforms data only for local
 * templates, so a server template leaves the input unchanged.
 */
using System;
using System.ComponentModel;
using System.Collections;

namespace Galvavio.Ultrascale
{
	public abstract class DocumentTemplate
	{		
		/// <summary>
		/// Stays null unless a constructor or caller sets it. LocalDocumentTemplate.Transform
		/// creates it on demand and adds entries to it in place.
		/// </summary>
		public Hashtable Parameters;		
		public string LanguageID = "";


		////////////////////////////////////////////////////////////////////////////////
		// CONSTRUCTORS
		////////////////////////////////////////////////////////////////////////////////

		protected DocumentTemplate() {}

		protected DocumentTemplate(Hashtable parameters)
		{
			this.Parameters = parameters;
		}

		protected DocumentTemplate(string languageId)
		{
			this.LanguageID = languageId;
		}

		protected DocumentTemplate(Hashtable parameters, string languageId)
		{
			this.Parameters = parameters;
			this.LanguageID = languageId;
		}

		/// <summary>
		/// Engine moves this into Parameters when Parameters is unset, and throws if both are set to different tables.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), Obsolete]
		public Hashtable XsltParameters;
	}

	public class ServerDocumentTemplate : DocumentTemplate
	{
		/// <summary>
		/// Engine builds one of these from a non-empty obsolete ServerTemplateID when no template
		/// and no TemplateStream are given.
		/// </summary>
		public string TemplateID = "";


		////////////////////////////////////////////////////////////////////////////////
		// CONSTRUCTORS
		////////////////////////////////////////////////////////////////////////////////

		public ServerDocumentTemplate(string serverTemplateId)
		{
			this.TemplateID = serverTemplateId;
		}

		public ServerDocumentTemplate(string serverTemplateId, Hashtable parameters) : base(parameters)
		{
			this.TemplateID = serverTemplateId;
		}

		public ServerDocumentTemplate(string serverTemplateId, Hashtable parameters, string languageId)
			: base(parameters, languageId)
		{
			this.TemplateID = serverTemplateId;
		}
	}
}
