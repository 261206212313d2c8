/// <summary>
/// One token read by StreamTokenizer: its kind and its text.
/// </summary>
public class Token {
    public TokenType Type;
    public string Value;

    public Token(TokenType type, string value) {
        Type = type;
        Value = value;
    }
}
