/*
 * Holds one shared DataHandler built from an application settings object, exposing those settings,
 * their general settings and a customer data collection created from the same settings.
 * GetInstance creates the instance on its first call and returns the stored one after that, so
 * every later caller gets the object built with the first settings passed in. It also keeps a
 * string-keyed dictionary of FunctionsCallEventHandler objects, which callers use to add and look
 * up subscribers.
 */
using System;
using System.Collections.Generic;
using VisuPress;
using VisuPress.CoreTypes;

namespace SolleVo
{
    public class DataHandler
    {
        // Locking for single access realization
        private static object syncRoot = new Object();
        private static volatile DataHandler? m_instance = null;
        protected GeneralSettingsBase m_GeneralSettings;
        public CoreDataCollection<HumanPatientDataCore> CustomerCollection;
        protected IVisuPressSettings m_DorroRixSettings;
        
        public static DataHandler GetInstance(IVisuPressSettings dorroRixSettings)
        {
            // A new object is built only when none is stored yet; once one exists, the argument is
            // ignored and the stored instance is returned.
            if (m_instance == null)
            {
                lock (syncRoot)
                {
                    m_instance = new DataHandler(dorroRixSettings);
                }
            }

            return m_instance;
        }

        public virtual GeneralSettingsBase GeneralSettings // As reference
        {
            get
            {
                // Throws rather than returning null when no settings object is set, which can only
                // happen if the setter is given null after construction.
                if (DorroRixSettings != null)
                {
                    return DorroRixSettings.GeneralSettings;
                }
                throw new Exception("Settings class of the application does not implement IDorroRixSettings interface!");
            }
        }

        // List containing subscribers
        Dictionary<string, FunctionsCallEventHandler> m_OnDorroRixFunctionsSubscriberResponses = new Dictionary<string, FunctionsCallEventHandler>();
        // Response/Reference event handler list of subscriber
        public Dictionary<string, FunctionsCallEventHandler> OnDorroRixFunctionsSubscriberResponse
        {
            get
            {
                return m_OnDorroRixFunctionsSubscriberResponses;
            }
        }

        public virtual IVisuPressSettings DorroRixSettings // As reference
        {
            get
            {
                return m_DorroRixSettings;
            }
            set
            {
                m_DorroRixSettings = value;
            }
        }

        public DataHandler(IVisuPressSettings dorroRixSettings)
        {
            // A null argument is rejected here, so after construction the settings reference stays
            // set until the setter replaces it.
            if (dorroRixSettings != null)
            {
                m_DorroRixSettings = dorroRixSettings;
            }
            else
            {
                throw new Exception("Parameter settings is null. Should be reference to application settings!");
            }

            if (DorroRixSettings == null)
            {
                throw new Exception("Settings class of the application does not implement IDorroRixSettings interface!");
            }

            // The collection is handed the same settings object by reference, so it and this
            // handler work from one settings instance.
            CustomerCollection = new CoreDataCollection<HumanPatientDataCore>(ref dorroRixSettings);
        }
    }
}
