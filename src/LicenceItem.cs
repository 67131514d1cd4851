/*
 * Pairs a licence product value with its display text for a data-bound list; ToString and Text
 * return the same text.
 */
namespace Splash
{
    internal class LicenceItem
    {
        public LicenceBlock.Products Value { get; set; }
        public string m_strText;
        public LicenceItem(Splash.LicenceBlock.Products product, string text = "")
        {
            Value = product;
            // Null or empty text falls back to the product's own name.
            m_strText = string.IsNullOrEmpty(text) ? LicenceBlock.ProductName(product) : text;
        }

        public override string ToString()
        {
            return m_strText;
        }

        public string Text
        {
            get
            {
                return m_strText;
            }
        }
    }
}
