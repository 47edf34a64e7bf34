// Stand-in for the maker's framework: writes rows as CSV lines with the given separator,
// quoting the fields that hold the separator, a quote or a line break.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveVia.UI.Core.Csv
{
    public class CsvWriter<T>
    {
        private readonly char _separator;

        public CsvWriter(char separator)
        {
            _separator = separator;
        }

        public string CreateString(IEnumerable<T> rows, Func<T, IEnumerable<string>> fieldsSelector)
        {
            return string.Join(Environment.NewLine,
                               rows.Select(row => string.Join(_separator.ToString(), fieldsSelector(row).Select(Escape))));
        }

        private string Escape(string field)
        {
            field ??= string.Empty;
            if (field.IndexOfAny(new[] { _separator, '"', '\r', '\n' }) < 0)
            {
                return field;
            }

            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
