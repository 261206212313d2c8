/// <summary>
/// Three token kinds: comma, quote and plain value.
/// </summary>
public enum TokenType {
    Comma, Quote, Value
}
