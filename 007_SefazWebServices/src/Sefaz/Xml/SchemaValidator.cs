/*
 * Validates an XML string against an XSD file and keeps every reported problem as a
 * ValidationExceptionItem with its message, line and position. ValidateXml resets the state and
 * reads the whole document through a validating reader. The callback marks the result invalid on
 * each event, so IsValid and Errors describe the last call. ValidationException turns such a list
 * into an exception.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using GalveTix.Exceptions;
using Sefaz.Extensions;

namespace Sefaz.Xml
{
    #region class SchemaValidator
    public class SchemaValidator
    {
        public bool IsValid { get; private set; }
        public List<ValidationExceptionItem> Errors { get; private set; }

        public SchemaValidator()
            : this(true)
        {
        }

        public SchemaValidator(bool valid)
        {
            // The parameterless constructor starts as valid; ValidateXml overwrites this value on
            // every call.
            IsValid = valid;
            Errors = new List<ValidationExceptionItem>();
        }

        public bool ValidateXml(string xml, string pathSchema)
        {
            IsValid = true;
            Errors.Clear();

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            // Schemas declared inline, or referenced by schemaLocation in the document, are loaded
            // as well, and warnings are passed to the callback too.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // A null target namespace takes the namespace declared in the schema file itself.
            settings.Schemas.Add(null, pathSchema);
            settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
            
            using(var stream = xml.ToStream()) {
                // Validation happens as the reader advances, so the loop reads to the end just to
                // trigger it. Malformed XML throws XmlException from Read instead of being added
                // to Errors.
                XmlReader reader = XmlReader.Create(stream, settings);
                while (reader.Read()) ; reader.Close();
            }

            return IsValid;
        }
        
        private void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            // Warnings and errors are handled alike, so a warning alone makes IsValid false.
            IsValid = false;
            Errors.Add(new ValidationExceptionItem(e.Exception.Message, e.Exception.LineNumber, e.Exception.LinePosition));
        }
    }
    #endregion

    #region class ValidationException
    /// <summary>
    /// The schema errors of a request; the message lists them one per line.
    /// </summary>
    public class ValidationException : GalveTix.Exceptions.ValidationException
    {
        /// <summary>
        /// Each item's ToString forms one line of the message, and the same items are then added to
        /// the inherited errors list.
        /// </summary>
        public ValidationException(List<ValidationExceptionItem> errors)
            : base(string.Join(Environment.NewLine, errors))
        {
            this.errors.AddRange(errors);
        }
    }
    #endregion
}
