using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Evritra.EvritraPatchUtility.Util.Logging;
using System.IO;
using System.Xml.Schema;

namespace Evritra.EvritraPatchUtility.Engine
{
    class XmlValidator
    {
        /// <summary>
        /// Verify the signature of an Xml file
        /// </summary>
        /// <param name="rsaPublicKeyFile">Public key file path</param>
        /// <param name="fileToVerify">Xml file path to verify</param>
        /// <returns>True if verify success, otherwise false</returns>
        public static bool VerifySignature(string rsaPublicKeyFile, string fileToVerify)
        {
            // Check whether the public key file exists.
            if (string.IsNullOrEmpty(rsaPublicKeyFile))
            {
                // An empty path is a caller error and throws, but a missing file is logged and
                // reported as false.
                throw new ArgumentException("RSA public key file path is not specified.");
            }
            if (!File.Exists(rsaPublicKeyFile))
            {
                EventLogger.WriteError(string.Format("Failed to locate the RSA public key file: {0}.", rsaPublicKeyFile));
                return false;
            }

            // Check whether fileToVerify exists.
            if (string.IsNullOrEmpty(fileToVerify))
            {
                throw new ArgumentException("The Xml file to be validated is not specified.");
            }
            if (!File.Exists(fileToVerify))
            {
                EventLogger.WriteError(string.Format("Failed to locate the Xml file: {0}.", fileToVerify));
                return false;
            }

            // Load public key
            RSACryptoServiceProvider publicKey = new RSACryptoServiceProvider();

            try
            {
                // A key file that is not valid RSA key XML is logged and reported as false rather
                // than thrown.
                publicKey.FromXmlString(File.ReadAllText(rsaPublicKeyFile));
            }
            catch (CryptographicException e)
            {
                EventLogger.WriteError(string.Format("The format of the public key is not valid. Error message: {0}", e.Message));
                return false;
            }

            // Load manifest Xml document
            XmlDocument xmlDoc = new XmlDocument();
            // Whitespace is part of the signed content; dropping it changes the digest and
            // CheckSignature then fails.
            xmlDoc.PreserveWhitespace = true;
            // With no resolver, loading fetches no external DTDs or entities.
            xmlDoc.XmlResolver = null;
            // Malformed XML throws XmlException here, which is not caught and reaches the caller.
            xmlDoc.Load(fileToVerify);

            // Create a new SignedXml object and pass it the xml document
            SignedXml signedXml = new SignedXml(xmlDoc);

            // Find the "Signature" node and create a new XmlNodeList object.
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

            // Fail if no signature was found.  
            if (nodeList.Count <= 0)
            {
                EventLogger.WriteError(string.Format("No Signature was found in the document: {0}.", fileToVerify));
                return false;
            }

            // Only one signature for the entire XML document is supported. Fail if more than one signature was found.  
            if (nodeList.Count > 1)
            {
                EventLogger.WriteError(string.Format("More that one signature was found for the document: {0}.", fileToVerify));
                return false;
            }

            // Load the first <signature/> node.
            try
            {
                signedXml.LoadXml((XmlElement)nodeList[0]);
            }
            catch (CryptographicException e)
            {
                EventLogger.WriteError(string.Format("The format of the public key is not valid. Error message: {0}", e.Message));
                return false;
            }

            // Check the signature and return the result.
            return signedXml.CheckSignature(publicKey);
        }

        /// <summary>
        /// Schema validation
        /// </summary>
        /// <param name="schemaFiles">Schema file path list</param>
        /// <param name="fileToVerify">File path to verify</param>
        /// <returns>True if the file is valid against the schemas, otherwise false</returns>
        public static bool VerifySchema(string[] schemaFiles, string fileToVerify)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // A null array throws here. An empty array adds no schemas, so only well-formedness is
            // then enforced.
            foreach (string schemaFile in schemaFiles)
            {
                XmlTextReader schemaReader = new XmlTextReader(schemaFile);
                // A null namespace takes the schema's own targetNamespace. An invalid schema
                // throws XmlSchemaException, which is not caught here.
                readerSettings.Schemas.Add(null, schemaReader);
                // The reader can be closed because the schema is already added to the set.
                schemaReader.Close();
            }
            readerSettings.ValidationType = ValidationType.Schema;
            readerSettings.ProhibitDtd = false;
            XmlTextReader fileReader = new XmlTextReader(fileToVerify);
            fileReader.XmlResolver = null;
            // No ValidationEventHandler is attached, so the first validation error is thrown
            // instead of collected.
            XmlReader vReader = XmlReader.Create(fileReader, readerSettings);

            bool fResult = false;
            // Reading to the end drives validation; reaching the end without an exception means
            // the file is valid.
            try
            {
                while (vReader.Read()) ;
                fResult = true;
            }
            catch (XmlSchemaException xse)
            {
                // XmlSchemaValidationException derives from XmlSchemaException and lands here. An
                // XmlException for malformed input is not caught and propagates after the reader
                // is closed.
                EventLogger.WriteError(string.Format("Schema validation error at line {0}, column {1}. Error message: \n{2}",
                    xse.LineNumber, xse.LinePosition, xse.Message));
            }
            finally
            {
                if (vReader != null)
                {
                    vReader.Close();
                }
            }

            return fResult;
        }
    }
}
