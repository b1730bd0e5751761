/*
 * Joins strings into one line after an optional fixed prefix, with a configurable separator and an
 * optional wrapper around each element. An empty result renders as "none" unless BlankWhenEmpty is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Startup
{
	/// <summary>Заменитель StringBuilder, позволяет отображать "none" если строка пуста</summary>
	public class TextJoiner
	{
		public TextJoiner()
		{
			_sb = new StringBuilder();
		}

		public TextJoiner(string prefix)
		{
			_startString = prefix;
			_sb = new StringBuilder(prefix);
		}

		public void AddRange(IEnumerable<string> strings)
		{
			foreach (string s in strings)
				Add(s);
		}

		public void Add(string str)
		{
            // The prefix does not count as content, so the separator goes in only once something
            // has been added beyond it. For example, prefix "Items: " with "a" and "b" gives
            // "Items: a, b".
            if (_startString == null && _sb.Length > 0
                || (_startString != null && _sb.Length > _startString.Length))
                _sb.Append(_splitter);

            if (!string.IsNullOrEmpty(_quote))
                _sb.Append(_quote);

			_sb.Append(str);

            if (!string.IsNullOrEmpty(_quote))
                _sb.Append(_quote);
		}

        /// <summary>Str that's added between elements</summary>
        public string Separator
        {
            get { return _splitter; }
            set { _splitter = value; }
        }
        
        /// <summary>Str that's added before/after each element</summary>
        public string Wrapper
        {
            get { return _quote; }
            set { _quote = value; }
        }
        
        public bool BlankWhenEmpty
        {
            get { return _blankIfEmpty; }
            set { _blankIfEmpty = value; }
        }

        public bool IsEmpty
        {
            get { return _sb.Length == 0; }
        }

		public override string ToString()
		{
			// With a non-empty prefix the builder is never empty, so the prefix alone is returned
			// instead of "none".
			if (_sb.Length == 0)
				return _blankIfEmpty ? String.Empty : "none";
			return _sb.ToString();
		}

		#region Private

        private readonly string _startString;

		private StringBuilder _sb;
		private bool _blankIfEmpty;
        private string _splitter = ", ";
        private string _quote = String.Empty;

		#endregion
	}
}
