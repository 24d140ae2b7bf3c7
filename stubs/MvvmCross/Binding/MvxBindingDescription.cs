// Stand-in for MvvmCross 5's data binding (not served here), written from this project's layouts
// and calls: "Target Source.Path, Converter=Name; Target2 ..." texts.
using System;
using System.Collections.Generic;

namespace MvvmCross.Binding
{
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public string ConverterName { get; set; }

        /// <summary>Parses the text of a local:MvxBind attribute, one description per ';'.</summary>
        public static IList<MvxBindingDescription> Parse(string text)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var part in (text ?? "").Split(';'))
            {
                var items = part.Split(',');
                var head = items[0].Trim();
                if (head.Length == 0)
                {
                    continue;
                }
                var space = head.IndexOf(' ');
                var description = new MvxBindingDescription
                {
                    TargetName = space < 0 ? head : head.Substring(0, space),
                    SourcePath = space < 0 ? "" : head.Substring(space + 1).Trim()
                };
                for (var i = 1; i < items.Length; i++)
                {
                    var pair = items[i].Split(new[] { '=' }, 2);
                    var key = pair[0].Trim();
                    var value = pair.Length > 1 ? pair[1].Trim() : "";
                    if (key == "Converter")
                    {
                        description.ConverterName = value;
                    }
                    else
                    {
                        // Here, any option other than Converter throws. MvvmCross's binding syntax
                        // also accepts other options, such as Mode, ConverterParameter and
                        // FallbackValue.
                        throw new FormatException("Unknown binding option " + key + " in: " + text);
                    }
                }
                result.Add(description);
            }
            return result;
        }
    }
}
