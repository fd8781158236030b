/*
 * Turns a text sensor reply into four channel values. Every "Data" is removed, the rest is split
 * on commas with empty fields dropped, and the first four fields are parsed as integers and stored
 * as doubles.
 */
using System;

namespace ZALVERO.ATE.MKVIIIConnection
{
    public class Series4000Data
    {
        public double Channel0 { get; set; }

        public double Channel1 { get; set; }

        public double Channel2 { get; set; }

        public double Channel3 { get; set; }

        public Series4000Data(string dataResponse)
        {
            ParseData(dataResponse);
        }

        private int ParseChannel(string channelData)
        {
            int channelData_int;
            // A field that is not an integer becomes 0; for example, "12.5" gives 0.
            if (int.TryParse(channelData, out channelData_int) == false)
            {
                return 0;
            }

            return channelData_int;
        }

        private void ParseData(string data)
        {
            // For example, "Data12,7,,3,9" gives 12, 7, 3 and 9. Fewer than four fields throws.
            var data_sections = data.Replace("Data", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            this.Channel0 = ParseChannel(data_sections[0]);
            this.Channel1 = ParseChannel(data_sections[1]);
            this.Channel2 = ParseChannel(data_sections[2]);
            this.Channel3 = ParseChannel(data_sections[3]);
        }
    }
}
