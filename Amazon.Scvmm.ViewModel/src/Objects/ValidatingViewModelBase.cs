/*
 * Keeps a map from property name to error message and serves it to bindings through
 * IDataErrorInfo. Subclasses call Validate to wipe the map, then write their own messages through
 * the protected indexer setter; IsValid is true only while the map is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.ViewModel.Objects
{
    public abstract class ValidatingViewModelBase : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Keys ignore case, so "AccessKey" and "accesskey" share one entry.
        /// </summary>
        private Dictionary<string, string> errors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        
        protected ValidatingViewModelBase()
        {
        }

        protected virtual void Validate()
        {
            this.errors.Clear();
        }

        public bool IsValid
        {
            get { return this.errors.Count == 0; }
        }
        
        public string Error
        {
            get
            {
                StringBuilder concatErrors = new StringBuilder();
                // Each message goes on its own line; an empty map yields an empty string.
                foreach (string error in this.errors.Keys)
                    concatErrors.AppendLine(this.errors[error]);

                return concatErrors.ToString();
            }
        }

        public string this[string columnName]
        {
            get
            {
                if (this.errors.ContainsKey(columnName)) 
                    return this.errors[columnName];

                return string.Empty;
            }
            protected set
            {
                if (string.IsNullOrEmpty(columnName)) 
                    throw new ArgumentNullException("columnName");

                // An empty or null message is still stored and still makes IsValid false.
                this.errors[columnName] = value;
            }
        }
    }
}
