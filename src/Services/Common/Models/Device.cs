/*
 * Holds a device whose LED layout is flattened into comma-separated "LedId-LedPosition" text and
 * whose image is kept as base64. ConvertNetworkDevice builds it from a NetworkDevice.
 * GetLedStructure parses the layout text back into LedStructure objects. GetImageSource decodes
 * the image lazily and caches the result. LedAnimationData bundles one LED's state, data, preview
 * shape and panel, together with per-run animation fields.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using PelleDex.Modules.LedCodes.Models;

namespace ZennoRa.Services.Common.Models
{
    public class Device
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Format is "LedId-LedPosition," repeated, with a trailing comma, as written by
        /// ConvertNetworkDevice.
        /// </summary>
        public string formattedLedStructure { get; set; } = string.Empty;

        public int Id { get; set; }
        public bool Active { get; set; }

        public string SubTitle { get; set; }

        [JsonPropertyName("device_image")]
        public string DeviceImage { get; set; }
        [JsonPropertyName("device_type_id")]
        public int DeviceTypeId { get; set; }
        [JsonPropertyName("device_type_name")]
        public string DeviceTypeName { get; set; }

        /// <summary>
        /// Cached by GetImageSource on first use.
        /// </summary>
        private ImageSource _imageSource;
        public ImageSource GetImageSource()
        {
            // An empty or null image returns null and leaves the cache untouched.
            if (string.IsNullOrEmpty(this.DeviceImage))
                return null;
            if (this._imageSource == null)
                this._imageSource = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(this.DeviceImage)));
            return this._imageSource;
        }

        public static Device ConvertNetworkDevice(NetworkDevice dev)
        {
            Device device = new Device();
            device.Id = dev.Id;
            device.Name = dev.Name;
            device.Active = dev.Active;
            device.DeviceImage = dev.DeviceImage;
            device.DeviceTypeId = dev.DeviceTypeId;
            device.DeviceTypeName = dev.DeviceTypeName;
            device.SubTitle = dev.SubTitle;
            device.formattedLedStructure = "";
            // Structures (2,0) and (4,1) produce "2-0,4-1,"; a null LedStructures list would throw
            // here.
            dev.LedStructures.ForEach(structure => device.formattedLedStructure = device.formattedLedStructure + structure.LedId.ToString() + "-" + structure.LedPosition.ToString() + ",");
            return device;
        }

        public List<LedStructure> GetLedStructure()
        {
            List<LedStructure> ledStructureList = new List<LedStructure>();
            // The trailing comma yields an empty last element, which the check below skips.
            foreach (string s in formattedLedStructure.Split(','))
            {
                if (s != "")
                {
                    LedStructure ledStructure = new LedStructure();
                    // An entry missing '-' or holding non-numbers throws instead of being skipped.
                    ledStructure.LedId = int.Parse(s.Split('-')[0]);
                    ledStructure.LedPosition = int.Parse(s.Split('-')[1]);
                    ledStructureList.Add(ledStructure);
                }
            }
            return ledStructureList;
        }
    }

    public class LedAnimationData
    {
        public PelleDex.Modules.LedCodes.Models.LedState state;
        public PelleDex.Modules.LedCodes.Models.LedData ledData;
        public Ellipse ledPreview;
        public global::ZennoRa.Components.Leds.LedPanel LedPanel;
        public char[] sequence;
        public string oldTick;

        public LedAnimationData(PelleDex.Modules.LedCodes.Models.LedData _ledData, PelleDex.Modules.LedCodes.Models.LedState _state, Ellipse _ledPreview, global::ZennoRa.Components.Leds.LedPanel _ledPanel)
        
        {
            this.state = _state;
            this.ledData = _ledData;
            this.ledPreview = _ledPreview;
            this.sequence = null;
            this.oldTick = "";
            this.LedPanel = _ledPanel;
        }

        /// <summary>
        /// Shares the state, data, preview and panel references with the source, but resets
        /// sequence and oldTick so the copy starts a fresh run.
        /// </summary>
        public LedAnimationData(LedAnimationData copy)
        {
            this.state = copy.state;
            this.ledData = copy.ledData;
            this.ledPreview = copy.ledPreview;
            this.sequence = null;
            this.oldTick = "";
            this.LedPanel = copy.LedPanel;
        }
    }
}
