/*
 * Groups three public, mutable fields: an int-to-int map, an int-to-ImageSource map and a text
 * value.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace EvteMex
{
    class CydebexInputContent
    {
        public Dictionary<int, int> EmotionDictionary = new Dictionary<int, int>();
        public Dictionary<int, ImageSource> ImageDictionary = new Dictionary<int, ImageSource>();
        /// <summary>
        /// Declared as object, so any value type can be stored here.
        /// </summary>
        public object Text = "";
    }
}
