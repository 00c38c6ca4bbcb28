/*
 * Holds a document and recolors single lines by turning each lexer token into a run whose style is
 * the token's kind.
 */
using CUILib;
using Flux.API;
using WPF = System.Windows;

namespace Vulcan
{
	using static DINPanel;

	class DINProofer
	{
		FTDocument mDoc;

		public DINProofer(FTDocument doc)
		{
			mDoc = doc;
		}

		public FTDocument DocumentText
		{
			get { return mDoc; }
			set { mDoc = value; }
		}

		public static void SyntaxColor(FTLine line)
		{
			string text = line.FullText;
			line.Runs.Clear();
			EStyle style;
			Lexer lexer = new(text, true);
			while (true)
			{
				Token token = lexer.RawNext();
				if (token == null || token.E == E.EOF)
					break;
				// The token kind's number is used as the style, so E and EStyle must keep matching
				// values.
				style = (EStyle)(int)token.E;
				FTRun run = new(token.Text, (int)style);
				line.Runs.Add(run);
			}
		}
	}
}
