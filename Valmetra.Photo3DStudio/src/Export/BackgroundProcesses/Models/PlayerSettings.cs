using System.Collections.Generic;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
	using Newtonsoft.Json;


	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.15.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PlayerSettings
    {
        [JsonProperty("preloaderText", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string PreloaderText { get; set; }
    
        [JsonProperty("autoLoad", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool AutoLoad { get; set; }
    
        [JsonProperty("autoPlay", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool AutoPlay { get; set; }
    
        [JsonProperty("playOnClick", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool PlayOnClick { get; set; }
    
        [JsonProperty("reverse", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool Reverse { get; set; }
    
        [JsonProperty("rotationSpeed", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int RotationSpeed { get; set; }
    
        [JsonProperty("horizontalFramesCount", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int HorizontalFramesCount { get; set; }
    
        [JsonProperty("verticalFramesCount", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int VerticalFramesCount { get; set; }
    
        [JsonProperty("zoomLevels", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<int> ZoomLevels { get; set; }
    }

}
