/*
 * Keeps a URL both as one string and as its parts (scheme, host, port, path, fragment, query, user
 * name, password) and keeps the two forms in step. Setting a part rebuilds Url through UpdateUrl,
 * and setting Url splits it back into parts through ParseUrl, both using UriBuilder. The shared
 * updating flag stops the two from calling each other in a loop. EditFieldList and SchemeList are
 * carried alongside and take no part in the sync.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	[DataContract]
	public class MetaDataUrlDTO : MetaDataBaseDTO
	{
		private List<string> editFieldList;
		[DataMember]
		public List<string> EditFieldList 
		{
			get { return editFieldList; }
			set { if (editFieldList != value) { editFieldList = value; NotifyPropertyChanged ("EditFieldList"); } }
		}

        private List<string> schemeList;
        [DataMember]
        public List<string> SchemeList { get { return schemeList; } set { if(schemeList != value) { schemeList = value; NotifyPropertyChanged("SchemeList"); } } }

		private string scheme;
		[DataMember]
		public string Scheme 
		{ 
			get { return scheme; } 
			set 
			{ 
                if (scheme != value)
                {
                    scheme = value;
                    NotifyPropertyChanged("Scheme"); 
                    UpdateUrl(); 
                } 
			} 
		}

		private string hostName;
		[DataMember]
		public string HostName 
		{ 
			get { return hostName; } 
			set 
			{ 
				if (hostName != value) 
				{
					hostName = value; 
					NotifyPropertyChanged ("HostName"); 
					UpdateUrl (); 
				} 
			} 
		}

		private int port;
		[DataMember]
		public int Port 
		{ 
			get { return port; } 
			set 
			{ 
				if (port != value) 
				{
					port = value; 
					NotifyPropertyChanged ("Port"); 
					UpdateUrl (); 
				} 
			} 
		}

		private string path;
		[DataMember]
		public string Path 
		{ 
			get { return path; } 
			set 
			{ 
				if (path != value) 
				{ 
					path = value; 
					NotifyPropertyChanged ("Path"); 
					UpdateUrl (); 
				} 
			} 
		}

		private string fragment;
		[DataMember]
		public string Fragment 
		{ 
			get { return fragment; } 
			set 
			{ 
				if (fragment != value) 
				{ 
					fragment = value; 
					NotifyPropertyChanged ("Fragment"); 
					UpdateUrl (); 
				} 
			} 
		}

		private string query;
		[DataMember]
		public string Query 
		{ 
			get { return query; } 
			set 
			{ 
				if (query != value) 
				{ 
					query = value; 
					NotifyPropertyChanged ("Query"); 
					UpdateUrl (); 
				} 
			} 
		}

		private string userName;
		[DataMember]
		public string UserName 
		{ 
			get { return userName; } 
			set 
			{ 
				if (userName != value) 
				{ 
					userName = value; 
					NotifyPropertyChanged ("UserName"); 
					UpdateUrl (); 
				} 
			} 
		}

		private string password;
		[DataMember]
		public string Password 
		{ 
			get { return password; } 
			set 
			{ 
				if (password != value) 
				{ 
					password = value; 
					NotifyPropertyChanged ("Password"); 
					UpdateUrl (); 
				} 
			} 
		}

		private string url;
		[DataMember]
		public string Url 
		{ 
			get { return url; } 
			set 
			{ 
				if (url != value) 
				{
					url = value; 
					NotifyPropertyChanged ("Url"); 
					ParseUrl (); 
				} 
			} 
		}

		/// <summary>
		/// True while UpdateUrl or ParseUrl is writing properties; each setter they trigger calls
		/// back into one of them, which then returns at once.
		/// </summary>
		private bool updating;

		private void UpdateUrl()
        {
            if (updating)
                return;

            updating = true;
			// Any exception from UriBuilder, for example an invalid host or scheme, is swallowed
			// and leaves Url as it was. The flag is reset after the catch, so a failure doesn't
			// block later updates.
			try 
			{
				var builder = new UriBuilder ();
                builder.Scheme = Scheme;
				builder.Host = HostName;
				builder.Path = Path;
				builder.Fragment = Fragment;
				builder.Query = Query;
				builder.UserName = UserName;
				builder.Password = Password;

				Url = builder.Uri.AbsoluteUri;
				Port = builder.Port;
			}
			catch 
			{
			}

			updating = false;
		}

		private void ParseUrl()
		{
			if (updating)
				return;
			
			updating = true;
			try 
			{
				var builder = new UriBuilder (url);
                Scheme = builder.Scheme;
				HostName = builder.Host;
				Port = builder.Port;
				Path = builder.Path;
				Fragment = builder.Fragment;
				Query = builder.Query;
				UserName = builder.UserName;
				Password = builder.Password;
			}
			catch 
			{
			}

			updating = false;
		}

		public override MetaDataBaseDTO Clone ()
		{
			var tgt = new MetaDataUrlDTO ();
			CopyTo (tgt);
			return tgt;
		}

        public void CopyTo (MetaDataUrlDTO tgt)
		{
			base.CopyTo (tgt);

			// A null list stays null; copying the lists keeps the two objects from sharing
			// them.
			tgt.EditFieldList = EditFieldList == null ? null : EditFieldList.ToList ();
            tgt.SchemeList = SchemeList == null ? null : SchemeList.ToList();
			// Of the URL members only Url is copied. The target's setter parses it into the parts,
			// so they follow Url rather than being copied one by one. If the target already holds
			// the same Url, nothing is re-parsed.
			tgt.Url = Url;
		}

        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleUrl(this);
        }
	}
}
