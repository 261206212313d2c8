/*
 * Lazily splits text read line by line from a TextReader into Value, Quote and Comma tokens as the
 * enumerator advances. Other characters collect in a StringBuilder until a quote or comma arrives;
 * line breaks add nothing to it and emit no token.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public class StreamTokenizer : IEnumerable<Token>
{
    private TextReader _reader;

    public StreamTokenizer(TextReader reader)
    {
        _reader = reader;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<Token> GetEnumerator()
    {
        var sb = new StringBuilder();
        string line = null;
        // Tokens are pulled from the reader as it is consumed, so enumerating a second time
        // continues from wherever the reader stopped.
        while( (line = this._reader.ReadLine()) != null )
        {
            for( int i = 0; i < line.Length; i++ )
            {
                var ch = line[i];
                switch( ch )
                {
                    // Quotes do not group text: a,"b" yields Value a, Comma, Quote, Value b,
                    // Quote, and a comma between quotes still splits.
                    case '"':
                    case '\'':
                        if( sb.Length > 0 )
                        {
                            yield return new Token( TokenType.Value, sb.ToString() );
                            // Setting Length to 0 empties the buffer so the next value starts
                            // fresh.
                            sb.Length = 0;
                        }
                        yield return new Token( TokenType.Quote, ch.ToString() );
                        break;
                    case ',':
                        if( sb.Length > 0 )
                        {
                            yield return new Token( TokenType.Value, sb.ToString() );
                            sb.Length = 0;
                        }
                        yield return new Token( TokenType.Comma, ch.ToString() );
                        break;
                    default:
                        sb.Append( ch );
                        break;
                }
            }
        }
    }
}
