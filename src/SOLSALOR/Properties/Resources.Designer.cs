namespace SOLSALOR.Properties
{

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("SOLSALOR.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string str_not_found
        {
            get
            {
                return ResourceManager.GetString("str_not_found", Culture);
            }
        }

        public static string str_cb_not_found
        {
            get
            {
                return ResourceManager.GetString("str_cb_not_found", Culture);
            }
        }

        public static string str_version_mismatch_update
        {
            get
            {
                return ResourceManager.GetString("str_version_mismatch_update", Culture);
            }
        }

        public static string str_delete_path
        {
            get
            {
                return ResourceManager.GetString("str_delete_path", Culture);
            }
        }

        public static string str_last_saved_path
        {
            get
            {
                return ResourceManager.GetString("str_last_saved_path", Culture);
            }
        }

        public static string str_error
        {
            get
            {
                return ResourceManager.GetString("str_error", Culture);
            }
        }

        public static string str_start_recording
        {
            get
            {
                return ResourceManager.GetString("str_start_recording", Culture);
            }
        }

        public static string str_stop_recording
        {
            get
            {
                return ResourceManager.GetString("str_stop_recording", Culture);
            }
        }
    }
}
