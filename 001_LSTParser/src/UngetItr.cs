/*
 * Provides sequential reading with one step of push-back over any sequence of reference items.
 * GetNext returns null at the end, Unget makes the next GetNext return the last item again, and
 * only one Unget may be pending at a time. Two string variants add line handling: one skips blank
 * lines and lines that are "C" or start with "C ", and the other counts lines and keeps the count
 * right across Unget.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LSTParser
{
    internal class UngetItr<Item> where Item : class
    {
        public readonly int ItemCount;

        private readonly IEnumerator<Item> mItr;

        private Item mCurrentItem;
        private bool mCanUnget;

        /// <summary>
        /// Count() walks the sequence once before the enumerator is used, so a lazily generated
        /// sequence is produced twice.
        /// </summary>
        public UngetItr(IEnumerable<Item> items) : this(items.GetEnumerator(), items.Count())
        { }

        public UngetItr(IEnumerator<Item> itr, int itemCount)
        {
            mItr = itr;
            ItemCount = itemCount;
        }

        public virtual Item GetNext()
        {
            if(mCanUnget)
                mCanUnget = false;
            else
                mCurrentItem = mItr.MoveNext() ? mItr.Current : null;
            return mCurrentItem;
        }
        /// <summary>
        /// Skips items until one satisfies the predicate, returning null if the end comes first.
        /// </summary>
        public Item GetNext(Func<Item, bool> predicate)
        {
            do
            {
                mCurrentItem = GetNext();
                if(mCurrentItem == null)
                    return null;
            }
            while(!predicate(mCurrentItem));
            return mCurrentItem;
        }

        public virtual void Unget()
        {
            if(mCanUnget)
                throw new InvalidOperationException("Internal: Previous unget still pending");
            mCanUnget = true;
        }
    }

    internal sealed class LstUngetItr : UngetItr<string>
    {
        private readonly LstItr mItr;

        public LstUngetItr(LstItr itr) : base(itr, itr.ItemCount)
        {
            mItr = itr;
        }
        public LstUngetItr(IEnumerable<string> lstLines) : this(new LstItr(lstLines))
        {
        }

        public override string GetNext()
        {
            string line;
            while(true)
            {
                if((line = base.GetNext()) == null)
                    return null;
                // Empty lines and lines that are "C" or begin with "C " are passed over, so
                // callers see only the other lines.
                if((line.Length > 0)  &&  (line != "C"  &&  !line.StartsWith("C ")))
                    break;
            }
            return line;
        }

        public int LineNumber { get { return mItr.LineNumber; } }
    }

    internal sealed class TextLineItr : UngetItr<string>
    {
        private int mLineNumber;

        public TextLineItr(string multiLineText) : this(GetLines(multiLineText))
        { }
        public TextLineItr(IEnumerable<string> textLines) : base(textLines)
        { }

        public override string GetNext()
        {
            var item = base.GetNext();
            // Only real lines are counted, so reaching the end leaves the count unchanged.
            if(item != null) ++mLineNumber;
            return item;
        }

        public int LineNumber { get { return mLineNumber; } }

        public override void Unget()
        {
            // An Unget before any line has been read would make the count negative, so it throws.
            if(mLineNumber == 0)
                throw new InvalidOperationException("Internal: Unget called before any GetNext call");
            base.Unget();
            --mLineNumber;
        }

        public static IEnumerable<string> GetLines(string s)
        {
            using(var sr = new System.IO.StringReader(s))
            {
                while(true)
                {
                    string l = sr.ReadLine();
                    if(l == null)
                        break;
                    yield return l;
                }
            }
        }

    }
}
