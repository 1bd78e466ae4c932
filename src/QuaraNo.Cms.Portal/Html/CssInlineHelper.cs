namespace QuaraNo.Cms.Html
{
    /// <summary>
    /// Copies the style sheets of an HTML document into its elements' style attributes, as mail
    /// clients want it.
    /// </summary>
    public class CssInlineHelper
    {
        /// <summary>
        /// The document with each rule's declarations in the style attributes of the elements it
        /// selects; the style elements stay.
        /// </summary>
        public string MoveCssInline(string html) => PreMailer.Net.PreMailer.MoveCssInline(html).Html;
    }
}
