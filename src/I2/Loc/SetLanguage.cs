using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// Simple component to allow the user to change the language.
	/// </summary>
	[AddComponentMenu("I2/Localization/SetLanguage")]
	public class SetLanguage : MonoBehaviour
	{
		public string _Language;

		void OnClick()
		{
			ApplyLanguage();
		}

		public void ApplyLanguage ()
		{
			// The language is switched only when HasLanguage accepts _Language. Otherwise the
			// click does nothing.
			if (LocalizationManager.HasLanguage(_Language, true, true))
				LocalizationManager.CurrentLanguage = _Language;
		}
	}
}
