namespace DataTrek
{
	/// <summary>
	/// Generator is the base class for all challenge generators.
	/// </summary>
	public abstract class Generator
	{
		protected string userName;
		protected string challengeCode;
		protected string ipAddress;
		protected Randomizer randomizer;

		/// <summary>
		/// Create a new challenge for the given user name and challenge code.
		/// </summary>
		public abstract Challenge Generate();

		/// <summary>
		/// The randomizer is seeded from the user name and challenge code, so the same pair always
		/// gives the same randomizer state.
		/// </summary>
		public Generator(string _userName, string _challengeCode)
		{
			userName = _userName;
			challengeCode = _challengeCode;
			randomizer = new Randomizer(_userName, _challengeCode);

			string ip = Config.Get("ip");
			// The literal "auto" means the address is detected at run time. Any other value is
			// used exactly as written.
			if (ip == "auto")
			{
				ipAddress = Utils.GetIpAddress();
			}
			else
			{
				ipAddress = ip;
			}
		}

		/// <summary>
		/// Get the result code for the challenge.
		/// </summary>
		/// <returns>A string with the result code.</returns>
		public string GetResultCode()
		{
			// The result comes from the shared randomizer, so calling Generate first can change
			// which code is returned.
			return randomizer.RandomResultCode();
		}

	}
}
