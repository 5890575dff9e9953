using System;
using System.Net;
using System.Reflection;

namespace Amazon.S3
{
	/*
		This is necessary because the HttpWebRequest has a private non-extension method 
		that we need to make this operation optimal rather than doing it ourselves.
	*/
    public static class HttpHelper
    {
        /// <summary>
        /// Cached after the first successful lookup; never reset, so the reflection scan runs at
        /// most once per successful lookup.
        /// </summary>
        static MethodInfo _addRangeMethodInfo = null;
        private static void GetMethodInfo()
        {
            if (_addRangeMethodInfo == null)
            {
                Type httpWebType = typeof(HttpWebRequest);

                MethodInfo[] methods = httpWebType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic);

                foreach (var method in methods)
                {
                    // Takes the first non-public instance method named AddRange, matching by name
                    // only, so its parameter list is assumed to be (string, string, string).
                    if (method.Name == "AddRange")
                    {
                        _addRangeMethodInfo = method;
                        break;
                    }
                }
                
                if (_addRangeMethodInfo == null)
                {
                    // Fails every call on runtimes whose HttpWebRequest has no such private
                    // method.
                    throw new Exception("HttpWebRequest type is missing the private AddRange method");
                }
            }
        }


        /// <summary>
        /// Adds a byte range header to the request for a specified range.
        /// </summary>
        /// <param name="req">The request</param>
        /// <param name="from">Starting byte position</param>
        /// <param name="to">Ending byte position</param>
        public static void AddRange(this HttpWebRequest req, long from, long to)
        {
            GetMethodInfo();
            
            var fromStr = from.ToString();
            var toStr = to.ToString();

            // Positions travel as strings so values beyond the int range of the public AddRange
            // overloads reach the header, e.g. 5000000000 to 5000000999.
            _addRangeMethodInfo.Invoke(req, new object[] { "bytes", fromStr, toStr });
        }

        /// <summary>
        /// Adds a byte range header to the request for a specified range.
        /// </summary>
        /// <param name="req">The request</param>
        /// <param name="from">Starting byte position.
        /// The ending position will be the end of the file. </param>
        public static void AddRange(this HttpWebRequest req, long from)
        {
			GetMethodInfo();
            
            string r = from.ToString();
            
            // An empty end string leaves the range open, asking for everything from the start
            // position to the end.
            _addRangeMethodInfo.Invoke(req, new object[] { "bytes", r, "" });
        }
	}
}
