/*
 * Base message type: a plain data holder whose properties store and return values with no
 * validation, so null or empty strings pass through unchanged. Subclasses such as EditPassword,
 * ImageFileMsg and P2PFileMsg add their own fields on top of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IMLibrary4.Net;

namespace IMLibrary4.Protocol
{
    public class Element
    {
        /// <summary>
        /// This is a public field, not a property, and it keeps DateTime's default until a caller
        /// assigns it.
        /// </summary>
        public DateTime LastActivity;

        private string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        private string _from;
        public string from
        {
            get { return _from; }
            set { _from = value; }
        }

        private string _to;
        public string to
        {
            get { return _to; }
            set { _to = value; }
        }

        private type _type;
        public type type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _id;
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _version;
        public string version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Data starts as an empty list, so callers can add items without a null check, but the
        /// setter replaces it with any list given, including null.
        /// </summary>
        private List<Object> data = new List<Object>();
        public List<Object> Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Defaults to false; ImageFileMsg sets it to true in its constructor.
        /// </summary>
        public bool IsSaveAsOfflineMsg = false;
    }
}
