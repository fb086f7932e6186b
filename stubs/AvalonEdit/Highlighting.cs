// Stand-in for AvalonEdit's highlighting definitions (part of the text renderer, so plain): HighlightingLoader
// checks that a document is a named .xshd SyntaxDefinition and gives a definition;
// HighlightingManager is the resolver passed to it. Nothing draws colours: the TextEditor stand-in shows plain text.
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
    }

    public class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        /// <summary>Reads a SyntaxDefinition document; throws XmlException on any other document.</summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            var root = XDocument.Load(reader).Root;
            var name = (string)root?.Attribute("name");
            if (root?.Name.LocalName != "SyntaxDefinition" || string.IsNullOrEmpty(name))
            {
                throw new XmlException("Not a named xshd SyntaxDefinition");
            }
            return new Definition();
        }

        private sealed class Definition : IHighlightingDefinition
        {
        }
    }
}
