// Stand-in for the QuestPDF library (not served here): the types callers implement or hold.
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure;

public enum LicenseType { Community }

public enum Unit { Point, Millimetre }

/// <summary>A document that describes its pages in Compose.</summary>
public interface IDocument
{
    void Compose(IDocumentContainer container);
}

public interface IDocumentContainer
{
    /// <summary>Adds a page set: one page or more, as many as its content needs.</summary>
    void Page(Action<PageDescriptor> compose);
}

/// <summary>A slot that takes one element; see the extension methods in QuestPDF.Fluent.</summary>
public interface IContainer;
