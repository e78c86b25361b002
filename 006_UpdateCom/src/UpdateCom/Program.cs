using System;
using System.Windows;

using UpdateCom.EnumAndTemplateSelector;

namespace UpdateCom
{
    /// <summary>
    /// The product starts the updater as: UpdateCom.exe &lt;language&gt; &lt;product id&gt;
    /// (language by name or number of LanguageType, e.g. "UpdateCom.exe English 1").
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application app = new Application();
            LanguageType language = LanguageType.English;
            int pid = 0;
            if (args.Length > 0)
            {
                Enum.TryParse(args[0], true, out language);
            }
            if (args.Length > 1)
            {
                int.TryParse(args[1], out pid);
            }
            app.Run(MainWindow.GetInstance(language, pid));
        }
    }
}
