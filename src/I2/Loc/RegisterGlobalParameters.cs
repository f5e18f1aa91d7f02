using UnityEngine;
using System.Collections.Generic;

namespace I2.Loc
{
    /// <summary>
    /// Just register this as global parameters manager
    /// </summary>
    public class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public virtual void OnEnable()
        {
            // The Contains check keeps one entry per instance. LocalizeAll(true) re-translates
            // existing texts so they pick up this manager.
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }


        public virtual void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        /// <summary>
        /// Subclasses override this to supply values.
        /// </summary>
        virtual public string GetParameterValue (string ParamName)
        {
            return null;	// This manager does not have any parameters, check the other managers registered 
        }
    }
}
