/*
 * Reports a bad connection parameter for a site, naming it in ParameterName and tagging the error
 * with ExceptionMethod.Connect.
 */
using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    public class WrongParameterException : ConnectorException
    {
        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value>The name of the parameter.</value>
        public string ParameterName { get; private set; }

        /// <summary>
        /// Both constructors pass a null element; ParameterName is set after the base constructor
        /// has stored the message and site.
        /// </summary>
        public WrongParameterException(string message, Site site, string parameterName)
            : base(message, ExceptionMethod.Connect, site, null, null)
        {
            ParameterName = parameterName;
        }

        public WrongParameterException(string message, Site site, string parameterName, Exception inner)
            : base(message, ExceptionMethod.Connect, site, null, inner)
        {
            ParameterName = parameterName;
        }
    }
}
