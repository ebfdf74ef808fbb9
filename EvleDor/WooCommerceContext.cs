/*
 * Data shapes: WPLoginResponse receives a login response through Newtonsoft.Json, binding each
 * property to the JSON key named in its attribute, with the profile nested. DBUserProduct is a row
 * in a SQLite table.
 */
using Xamarin.Forms;
using Org.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using EvleDor.Resx;

namespace EvleDor
{
    public class WPLoginResponse 
    {
        [JsonProperty("Token")]
        public string Token { get; set; }

        [JsonProperty("UserEmail")]
        public string UserEmail { get; set; }

        [JsonProperty("UserNicename")]
        public string UserNicename { get; set; }

        [JsonProperty("UserDisplayName")]
        public string UserDisplayName { get; set; }

        /// <summary>
        /// The nested profile object is deserialized into WPProfile.
        /// </summary>
        [JsonProperty("Profile")]
        public WPProfile Profile { get; set; }
    }

    public class DBUserProduct
    {
        /// <summary>
        /// Slug is the primary key, so two stored products cannot share a slug.
        /// </summary>
        [SQLite.PrimaryKey]
        public string Slug { get; set; }
        public string Title { get; set; }
        public string ImageLink { get; set; }


        public string Description { get; set; }
        public string Content { get; set; }
        public string MoreInfo { get; set; }

        public bool UserHasProduct { get; set; }
        public string PurchaseDate { get; set; }
        public string Machine_SN { get; set; }
        public string ProductAssociation { get; set; }
    }
}
