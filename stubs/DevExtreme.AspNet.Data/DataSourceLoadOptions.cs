// Stand-in for the DevExtreme.AspNet.Data package, which no registry here serves: only the
// load-options base class and the parser that DataSourceLoadOptionsBinder calls.
using System;
using System.Text.Json;

namespace DevExtreme.AspNet.Data
{
    /// <summary>
    /// Grid load options: paging, total count, sorting and filter as sent by the grid.
    /// </summary>
    public class DataSourceLoadOptionsBase
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool RequireTotalCount { get; set; }
        public JsonElement? Sort { get; set; }
        public JsonElement? Filter { get; set; }
    }
}

namespace DevExtreme.AspNet.Data.Helpers
{
    public static class DataSourceLoadOptionsParser
    {
        /// <summary>
        /// Reads each option by its key; a missing (null) value leaves the option unset.
        /// </summary>
        public static void Parse(DataSourceLoadOptionsBase loadOptions, Func<string, string> valueSource)
        {
            var skip = valueSource("skip");
            var take = valueSource("take");
            var requireTotalCount = valueSource("requireTotalCount");
            var sort = valueSource("sort");
            var filter = valueSource("filter");
            if (!string.IsNullOrEmpty(skip))
                loadOptions.Skip = int.Parse(skip);
            if (!string.IsNullOrEmpty(take))
                loadOptions.Take = int.Parse(take);
            if (!string.IsNullOrEmpty(requireTotalCount))
                loadOptions.RequireTotalCount = bool.Parse(requireTotalCount);
            if (!string.IsNullOrEmpty(sort))
                loadOptions.Sort = JsonDocument.Parse(sort).RootElement;
            if (!string.IsNullOrEmpty(filter))
                loadOptions.Filter = JsonDocument.Parse(filter).RootElement;
        }
    }
}
