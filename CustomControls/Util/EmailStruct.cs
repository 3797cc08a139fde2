namespace Util
{
	/// <summary>
	/// Contains all the email information to be sent in an email.
	/// Most of the items contained in this structure are encrypted.
	/// </summary>
	public struct EmailStruct
	{
		public EmailStruct(string subject, string[] toAddr, 
				string[] toName, string fromAddr, string fromName,
				string body, string regkey, string clientGuid, 
				string firstRunTime, int numLinks, int numPackages, string appVersion)
		{
			// One IV is generated per message and shared by every encrypted field below. It
			// travels in the iv field so the receiver can decrypt all of them with it.
			this.iv = EncDec.RandomIV();

			string password = "ENCRYPTION_PASSWORD_PLACEHOLDER";
			// The encrypted arrays keep the length and order of the inputs, so toAddr[i] still
			// pairs with toName[i] after encryption.
			string[] encToAddr = new string[toAddr.Length];
			for(int i=0 ; i<toAddr.Length ; i++)
			{
				encToAddr[i] = EncDec.Encrypt(toAddr[i], password, iv);
			}
			string[] encToName = new string[toName.Length];
			for(int i=0 ; i<toName.Length ; i++)
			{
				encToName[i] = EncDec.Encrypt(toName[i], password, iv);
			}

			this.subject = EncDec.Encrypt(subject, password, iv);
			this.toAddr = encToAddr;
			this.toName = encToName;
			this.fromAddr = EncDec.Encrypt(fromAddr, password, iv);
			this.fromName = EncDec.Encrypt(fromName, password, iv);
			this.body = EncDec.Encrypt(body, password, iv);
			this.regkey = EncDec.Encrypt(regkey, password, iv);

			//these are generally for stats - no need to encrypt them
			this.clientGuid = clientGuid;
			// The statistics fields are stored as given, alongside the encrypted fields.
			this.firstRunTime = firstRunTime;
			this.numLinks = numLinks;
			this.numPackages = numPackages;
			this.appVersion = appVersion;
		}

		public string subject;
		public string[] toAddr;
		public string[] toName;
		public string fromAddr;
		public string fromName;
		public string body;
		public string regkey;
		public byte[] iv;
		
		public string clientGuid;
		public string firstRunTime;
		public int numLinks;
		public int numPackages;
		public string appVersion;
	}
}
