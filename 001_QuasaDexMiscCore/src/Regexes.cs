using System.Text.RegularExpressions;

namespace QuasaDex.Misc.Core
{
    /// <summary>
    /// Predefined <see cref="Regex"/> instances for common matching tasks
    /// </summary>
    public static class Regexes
    {
        /// <summary>
        /// Matches to a single upper-case letter <see cref="Regex"/>
        /// </summary>
        public static readonly Regex UpperCaseLetters = new Regex("[A-Z]");

        /// <summary>
        /// Matches to a single lower-case letter <see cref="Regex"/>
        /// </summary>
        public static readonly Regex LowerCaseLetters = new Regex("[a-z]");

        /// <summary>
        /// Matches to a single number <see cref="Regex"/> (0-9)
        /// </summary>
        public static readonly Regex Numbers = new Regex("[0-9]");

        /// <summary>
        /// Matches to a single non alpha-numeric character (valid input is [^a-zA-Z0-9])
        /// </summary>
        public static readonly Regex NonAlphaNumericCharacters = new Regex("[^a-zA-Z0-9]");

        /// <summary>
        /// Matches to html tags of type &lt;br&gt;, &lt;br/&gt;, &lt;/br&gt;
        /// </summary>
        public static readonly Regex BrTags = new Regex("<[/]* *br *[/]*>");

        /// <summary>
        /// Matches to any Html tag
        /// </summary>
        public static readonly Regex HtmlTags = new Regex(@"<[/]* *\w+ *[/]*>");

        /// <summary>
        /// Matches to strings which could potentially result in a formally correct BLZ when extended by other digits
        /// </summary>
        public static readonly Regex FormallyCorrectBlzSoFar = new Regex(@"^[12345678]{1}\d*$");

        /// <summary>
        /// Matches to a formally correct BLZ (exactly 8 digits long, first digit between 1 and 8)
        /// </summary>
        public static readonly Regex FormallyCorrectBlz = new Regex(@"^[12345678]{1}\d{7}$");

        /// <summary>
        /// Matches to BICs which could potentially result in a formally correct BIC when extended
        /// </summary>
        public static readonly Regex FormallyCorrectBicSoFar = new Regex(@"^([A-Z]{1,4}$|[A-Z]{4}D$|[A-Z]{4}DE$|[A-Z]{4}DE[A-Z0-9]{1,5}$)");

        /// <summary>
        /// Matches to formally correct BICs (international bank codes) -> current as of: 12/18/2007
        /// </summary>
        public static readonly Regex FormallyCorrectBic = new Regex(@"^[a-zA-Z]{4}DE([a-zA-Z0-9]{2}|[a-zA-Z0-9]{5})$");
        
        /// <summary>
        /// Matches to formally correct e-mail addresses
        /// </summary>
        public static readonly Regex FormallyCorrectEMailAddress = new Regex(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?$");

        /// <summary>
        /// Matches to strings which could potentially result in a formally correct e-mail-addresses when extended
        /// </summary>
        public static readonly Regex FormallyCorrectEMailAddressSoFar = new Regex(@"^(?!.*(?:^[^a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]|@.*@|\.@|@\.|\.\.| ))");

        /// <summary>
        /// Matches to one or more spaces, tabs, or other whitespace characters
        /// </summary>
        public static readonly Regex Whitespace = new Regex(@"\s+");
    }
}
