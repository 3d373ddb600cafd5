/*
 * Builds a game-server message as a bracketed, comma-separated list that begins with the message
 * id; call Append methods in order, then Create.
 */
using System.Text;

namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver {
	internal class MessageBuilder {
		private readonly StringBuilder _builder;

		public MessageBuilder(int messageId) {
			_builder = new StringBuilder();
			_builder.Append("[");
			_builder.Append(messageId);
		}

		public MessageBuilder Append(int i) {
			_builder.Append(",");
			_builder.Append(i);
			return this;
		}

		public MessageBuilder Append(float f) {
			_builder.Append(",");
			// Rounds to one decimal and uses the invariant culture, so the separator is a dot;
			// e.g. 3.14159f becomes "3.1".
			_builder.Append(((float)System.Math.Round(f, 1)).ToString(System.Globalization.CultureInfo.InvariantCulture));
			return this;
		}

		public MessageBuilder Append(long l) {
			_builder.Append(",");
			_builder.Append(l);
			return this;
		}

		public MessageBuilder Append(string s) {
			_builder.Append(",\"" + s + "\"");
			return this;
		}

		public MessageBuilder AppendQuoteless(string s) {
			_builder.Append("," + s);
			return this;
		}

		public MessageBuilder AppendQuotesIfMissing(string s) {
			if(s.StartsWith("\"")) {
				return AppendQuoteless(s);
			}
			return Append(s);
		}

		/// <summary>
		/// Closes the list; e.g. new MessageBuilder(5).Append(2).Append("a").Create() yields
		/// [5,2,"a"].
		/// </summary>
		public string Create() {
			_builder.Append("]");

			return _builder.ToString();
		}
	}
}
