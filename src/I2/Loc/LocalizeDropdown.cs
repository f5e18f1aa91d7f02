using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace I2.Loc
{
	/// <summary>
	/// Simple component to handle the localization of UI Dropdown lists
	/// </summary>
	[AddComponentMenu("I2/Localization/Localize Dropdown")]
	public class LocalizeDropdown: MonoBehaviour
	{
		public List<string> _Terms = new List<string>();
		
		#region MonoBehaviour

		public void Start()
		{
			// The handler stays subscribed while the component is disabled; the enabled check in
			// OnLocalize skips those calls, and OnEnable catches up.
			LocalizationManager.OnLocalizeEvent += OnLocalize;
			OnLocalize(); // Localize this object
		}

		public void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= OnLocalize;
		}

		void OnEnable()
		{
			OnLocalize(); // Localize this object
		}

		#endregion

		public void OnLocalize()
		{
			if (!enabled || gameObject==null || !gameObject.activeInHierarchy) return;	// UI in prefabs fails this test, so they are localized using Start

			if (string.IsNullOrEmpty(LocalizationManager.CurrentLanguage))	// The Localization Manager is not ready yet
				return;

			UpdateLocalization();
		}

		public void UpdateLocalization()
		{
			var LabelSelection = GetComponent<Dropdown>();
			if (LabelSelection==null) return;

			// Clear the options and add the translate ones
			LabelSelection.options.Clear();

			// Options are rebuilt in _Terms order, so option index i always matches _Terms[i].
			// RefreshShownValue then updates the caption to the translated text.
			foreach (string term in _Terms)
            {
				string translation = LocalizationManager.GetTermTranslation (term);
				LabelSelection.options.Add (new Dropdown.OptionData (translation));
			}
			LabelSelection.RefreshShownValue();
		}
	}
}
