/*
 * Reads a JSON source into a set of ids. The whole stream is read as text and deserialized by
 * JsonUtility into a list of objects, each holding one skadnetwork_id field. Those values are then
 * gathered into a set, so duplicates collapse.
 */
namespace UnityEngine.Advertisements.Editor {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    internal class SkAdNetworkJsonParser : ISkAdNetworkParser {
        [Serializable]
        public class SkAdNetworkInfo {
            public string skadnetwork_id;
        }

        [Serializable]
        public class SkAdNetworkIdArray {
            public List<SkAdNetworkInfo> skadnetwork_ids;
        }

        public string GetExtension() {
            return SkAdNetworkFileExtension.JSON;
        }

        public HashSet<string> ParseSource(
            ISkAdNetworkSource source) {
            SkAdNetworkIdArray requiredIdObj;
            using (var fs = source.Open())
            using (var sr = new StreamReader(fs)) {
                requiredIdObj = JsonUtility.FromJson<SkAdNetworkIdArray>(sr.ReadToEnd());
            }
            var requiredIds = new HashSet<string>(from i in requiredIdObj.skadnetwork_ids select i.skadnetwork_id);
            // Entries whose id field is missing or empty come through as null or empty and are
            // removed here.
            requiredIds.RemoveWhere(id => String.IsNullOrEmpty(id));

            return requiredIds;
        }
    }
}
