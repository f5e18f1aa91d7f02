using UnityEngine;

public class PlayerData : Singleton<PlayerData>
{
	/// <summary>
	/// An int kept in PlayerPrefs under key.
	/// </summary>
	public class PrefInt
	{
		private string key;

		public PrefInt(string key)
		{
			this.key = key;
		}

		public int val
		{
			get { return PlayerPrefs.GetInt(key); }
			set { PlayerPrefs.SetInt(key, value); }
		}
	}

	public bool sound = true;
	public bool music = true;
	public PrefInt effectiveGameCount = new PrefInt("effectiveGameCount");
}
