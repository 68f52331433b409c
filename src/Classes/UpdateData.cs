namespace BelreRen.Classes
{
	public class UpdateData
	{
        public string published_at
        {
            get; set;
        }

        public string tag_name
        {
            get; set;
        }

		public string download_url_x86
		{
			get; set;
		}

		public string download_url_x64
		{
			get; set;
		}

		public string wallet_address
		{
			get; set;
		}

		public string bitcoin_wallet
		{
			get;
			set;
		}

		public string ethereum_wallet
		{
			get;
			set;
		}

	}
}
