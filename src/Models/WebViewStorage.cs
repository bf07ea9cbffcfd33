using Brirelor.AppHelper;
using LiteDB;

namespace Brirelor.Models
{
    /// <summary>
    /// The values that the web pages keep through get_data and do_set_data: one document per name,
    /// { _id: name, Value: value }, in the collection WebViewStorage of the database.
    /// </summary>
    public class WebViewStorage : IWebViewStorage
    {
        private const string CollectionName = "WebViewStorage";
        private const string ValueField = "Value";

        private readonly IKLiteDB _liteDB;

        public WebViewStorage(IKLiteDB liteDB)
        {
            _liteDB = liteDB;
        }

        /// <summary>
        /// Null when nothing is stored under the name.
        /// </summary>
        public string Get(string name)
        {
            var document = _liteDB.GetCollection(CollectionName).FindById(name);
            return document?[ValueField].AsString;
        }

        public void Set(string name, string value)
        {
            _liteDB.GetCollection(CollectionName).Upsert(new BsonDocument { ["_id"] = name, [ValueField] = value });
        }
    }
}
