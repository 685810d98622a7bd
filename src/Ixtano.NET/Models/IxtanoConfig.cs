/*
 * Holds connection settings: a token and base URL each for organization and menu endpoints plus a
 * terminal id, read from JSON by snake_case names or from XML elements.
 */
using Clients.Ixtano.Interfaces;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Настройки подключения
    /// </summary>
    public sealed class IxtanoConfig : IIxtanoConfig
    {
        [JsonProperty("organization_token")]
        [XmlElement]
        public string OrganizationToken { get; set; }

        [JsonProperty("organization_url")]
        [XmlElement]
        public string OrganizationUrl { get; set; }

        [JsonProperty("menu_token")]
        [XmlElement]
        public string MenuToken { get; set; }

        [JsonProperty("menu_url")]
        [XmlElement]
        public string MenuUrl { get; set; }

        [JsonProperty("terminal_id")]
        [XmlElement]
        public string TerminalId { get; set; }

        /// <summary>
        /// Builds a new instance on every read, so callers may modify it freely; TerminalId stays
        /// null.
        /// </summary>
        public static IxtanoConfig Default
        {
            get
            {
                return new IxtanoConfig
                {
                    OrganizationToken = "_",
                    OrganizationUrl = "https://branch.pizza-partner.example",

                    MenuToken = "_",
                    MenuUrl = "https://delivery.pizza-partner.example"
                };
            }
        }
    }
}
