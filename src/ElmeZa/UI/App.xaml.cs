using System;
using System.Linq;
using System.Threading;
using System.Windows;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Raised in the running instance, on a background thread, each time a second start is
        /// turned away.
        /// </summary>
        public static event Action OnSingleInstanceWakeUp;

        private const string SingleInstanceName = "ElmeZa.UI.SingleInstance";
        private Mutex singleInstanceMutex;
        private EventWaitHandle wakeUpEvent;

        /// <summary>
        /// Only the first start keeps running; a later one signals it and shuts down before the
        /// main window is created.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            singleInstanceMutex = new Mutex(true, SingleInstanceName, out bool isFirstInstance);
            wakeUpEvent = new EventWaitHandle(false, EventResetMode.AutoReset, SingleInstanceName + ".WakeUp");
            if (!isFirstInstance)
            {
                wakeUpEvent.Set();
                StartupUri = null;
                Shutdown();
                return;
            }

            new Thread(() =>
            {
                while (wakeUpEvent.WaitOne())
                {
                    OnSingleInstanceWakeUp?.Invoke();
                }
            }) { IsBackground = true }.Start();

            DriverInstance.getInstance().LanguageChanged += ShowLanguage;
            DriverInstance.getInstance().ChangeLanguage(DriverInstance.getInstance().GetCurrentLang());

            base.OnStartup(e);
        }

        /// <summary>
        /// Puts the language's string dictionary in place of the one shown.
        /// </summary>
        private void ShowLanguage(string dictionaryPath)
        {
            var dictionaries = Resources.MergedDictionaries;
            var language = new ResourceDictionary() { Source = new Uri(dictionaryPath) };
            int index = dictionaries.ToList().FindIndex(x => x.Source != null && x.Source.AbsoluteUri.Contains("/Resources/Language/"));
            if (index >= 0)
            {
                dictionaries[index] = language;
            }
            else
            {
                dictionaries.Insert(0, language);
            }
        }
    }
}
