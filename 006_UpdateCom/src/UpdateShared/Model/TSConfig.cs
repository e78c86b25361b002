using Newtonsoft.Json;

namespace UpdateShared.Model
{
    // 表示获取到的ts_config.json中的结构
    public class TSConfigSetting
    {
        [JsonProperty("common")]
        public Commons Common { get; set; }

        /// <summary>
        /// The key "syvalin_updater" must match the file exactly, because only the attribute maps
        /// it to UpdaterSetting.
        /// </summary>
        [JsonProperty("syvalin_updater")]
        public UpdaterSettings UpdaterSetting { get; set; }
    }

    // 表示ts_config.json中的common属性
    public class Commons
    {
        /// <summary>
        /// The attribute maps the JSON key, so the lowercase property name can change freely.
        /// </summary>
        [JsonProperty("product_name")]
        public string product_name { get; set; }
    }

    // 表示ts_config.json中的syvalin_updater属性
    public class UpdaterSettings
    {
        [JsonProperty("theme_color")]
        public string ThemeColor { get; set; }

        [JsonProperty("button_shape")]
        public string ButtonShape { get; set; }

        // 更新服务器地址 (the update server AutoUpdateManager asks)
        [JsonProperty("update_server")]
        public string UpdateServer { get; set; }

        // 已安装的版本 (the installed version an update is compared with)
        [JsonProperty("current_version")]
        public string CurrentVersion { get; set; }
    }
}
