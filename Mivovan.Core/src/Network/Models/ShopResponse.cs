/*
 * Shop search results and the item types inside them. ShopResponse holds the product list and a
 * meta block. Each Contentable is one item whose subject, publisher and units arrive as loosely
 * typed JSON. Logic in their getters turns these into plain strings, trying AdditionalClass as the
 * shape for each. DemoInfo nests a ReaderInfo for demo reading.
 */
using System.Collections.Generic;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{

    public class ShopResponse
    {

        [JsonProperty("products")]
        public System.Collections.Generic.IList<Product> Products
        {
            get;
            set;
        }
        [JsonProperty("meta")]
        public Meta Meta
        {
            get;
            set;
        }


    }

    public class Contentable
    {
        /// <summary>
        /// Backing fields that the Publisher and Subject getters overwrite on every read.
        /// </summary>
        private string _publisher;
        private string _subject;
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("code")]
        public object Code { get; set; }

        /// <summary>
        /// Subject, units and publisher are kept as raw objects so they can be either a JSON object
        /// or a bare value; the Subject, Units and Publisher getters turn them into text.
        /// </summary>
        [JsonProperty("subject")]
        public object SubjectOrig { get; set; }

        [JsonProperty("authors")]
        public IList<Author> Authors { get; set; }

        [JsonProperty("holder")]
        public string Holder { get; set; }

        [JsonProperty("units")]
        public IList<object> UnitsOrig { get; set; }

        [JsonProperty("unit_slugs")]
        public IList<Unit> UnitSlugs { get; set; }

        [JsonProperty("publisher")]
        public object PublisherOrig { get; set; }

        [JsonProperty("publish_year")]
        public string PublishYear { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("isbn_electronic")]
        public object IsbnElectronic { get; set; }

        [JsonProperty("isbn_paper")]
        public object IsbnPaper { get; set; }

        [JsonProperty("federal_list_number")]
        public string FederalListNumber { get; set; }

        [JsonProperty("federal_list_link")]
        public string FederalListLink { get; set; }

        [JsonProperty("paper_link")]
        public object PaperLink { get; set; }

        [JsonProperty("cover_url")]
        public string CoverUrl { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        /// <summary>
        /// ExternalId is int?, so an absent id stays null, while RemainingDays is a plain int and
        /// stays 0.
        /// </summary>
        [JsonProperty("external_id")]
        public int? ExternalId { get; set; }

        [JsonProperty("remaining_days")]
        public int RemainingDays { get; set; }

        [JsonProperty("category")]
        public Category Category { get; set; }

        [JsonProperty("have_demo")]
        public bool HaveDemo { get; set; }

        [JsonProperty("reader")]
        public DemoInfo Reader { get; set; }


        public string Publisher
        {
            get
            {
                // Order matters: _publisher is first set to the raw text and then replaced by the
                // parsed title, so a failed parse keeps the raw text. An object with "title" X
                // gives "X". A bare string X cannot be parsed, throws, and X is returned. An
                // object without a title gives null. A null PublisherOrig gives "".
                if (PublisherOrig != null)
                {
                    var str = PublisherOrig.ToString();
                    _publisher = str;
                    try
                    {
                        var a = Newtonsoft.Json.JsonConvert.DeserializeObject<AdditionalClass>(str);

                        _publisher = a?.Title;

                    }
                    catch
                    {
                        //ignored
                    }
                    

                }
                else
                {
                    _publisher = "";
                }
                return _publisher;
            }
            set { _publisher = value; }
        }

        public string Subject
        {
            get
            {
                // Same steps and outcomes as Publisher, applied to SubjectOrig.
                if (SubjectOrig != null)
                {
                    var str = SubjectOrig.ToString();
                    _subject = str;
                    try
                    {
                        var a = Newtonsoft.Json.JsonConvert.DeserializeObject<AdditionalClass>(str);

                        _subject = a?.Title;
                    }
                    catch
                    {
                        //ignored
                    }
                }
                else
                {
                    _subject = "";
                }
                return _subject;
            }
            set { _subject = value; }
        }

        public IList<string> Units
        {
            get
            {
                var tmp = new List<string>();
                // A null UnitsOrig gives an empty list, as does a JSON array that is present but
                // empty.
                foreach (var unit in UnitsOrig ?? new List<object>())
                {
                    try
                    {
                        // An object with "number" 5 adds "5". A bare value such as 7 cannot be
                        // read as AdditionalClass, throws, and is added as its text "7". An object
                        // with no number adds null. A new list is built on every read.
                        var a = Newtonsoft.Json.JsonConvert.DeserializeObject<AdditionalClass>(unit.ToString());
                        tmp.Add(a?.Number);
                    }
                    catch
                    {
                        tmp.Add(unit.ToString());
                    }

                }


                return tmp;
            }
        }


    }

    /// <summary>
    /// Shape tried for publisher, subject and unit values; only title and number are read from it
    /// there.
    /// </summary>
    public class AdditionalClass
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }
    }

    /// <summary>
    /// Reader links for an item, with a nested ReaderInfo under "demo" for the demo copy.
    /// </summary>
    public class DemoInfo
    {
        [JsonProperty("demo")]
        public ReaderInfo Demo { get; set; }

        [JsonProperty("url")]
        public string OnlineReadingUrl { get; set; }

        [JsonProperty("token")]
        public string BookToken { get; set; }

    }

}
