/*
 * Holds exhaust layout data as plain settings objects. An ExhaustSystem owns two lists, one of
 * named Section entries and one of named Splitter entries. Each entry carries four string values:
 * Xon, Xoff, Yon and Yoff. No type here validates, parses or orders these values, so they stay
 * exactly as assigned. The two list properties carry GroupSettings attributes with different
 * numbers, and the entry classes carry none.
 */
using System.Collections.Generic;

namespace PelbeRex
{
    public class ExhaustSystem
    {
        #region Private Members
        /// <summary>
        /// Both lists stay null until assigned, because the constructor creates neither, so callers
        /// must set the properties or check for null before adding items.
        /// </summary>
        private List<Section> mSections;
        private List<Splitter> mSplitters;
        #endregion

        #region Constructors
        public ExhaustSystem()
        {
        }
        #endregion

        #region Public Properties
        [GroupSettings(5027)]
        public List<Section> Sections
        {
            get { return mSections; }
            // The setter stores the caller's list reference itself, so later changes the caller
            // makes to that list show through Sections; the same holds for Splitters.
            set { mSections = value; }
        }
        [GroupSettings(5028)]
        public List<Splitter> Splitters
        {
            get { return mSplitters; }
            set { mSplitters = value; }
        }
        #endregion

    }
    public class Section
    {
        #region Private Members

        private string mSectionName;
        /// <summary>
        /// The four values are strings, not numbers, so nothing here checks that they hold numbers;
        /// a null or empty string is stored as given.
        /// </summary>
        private string mXon;
        private string mXoff;
        private string mYon;
        private string mYoff;

        #endregion
        #region Constructors
        public Section()
        {
        }
        #endregion

        #region Public Properties
        public string SectionName
        {
            get { return mSectionName; }
            set { mSectionName = value; }
        }
        public string Xon
        {
            get { return mXon; }
            set { mXon = value; }
        }
        public string Xoff
        {
            get { return mXoff; }
            set { mXoff = value; }
        }
        public string Yon
        {
            get { return mYon; }
            set { mYon = value; }
        }
        public string Yoff
        {
            get { return mYoff; }
            set { mYoff = value; }
        }
        #endregion

    }
    public class Splitter
    {
        #region Private Members

        private string mSplitterName;
        /// <summary>
        /// Splitter has the same four string values as Section, with SplitterName in place of
        /// SectionName. The two types share no base class, so a change to one is not carried to the
        /// other.
        /// </summary>
        private string mXon;
        private string mXoff;
        private string mYon;
        private string mYoff;

        #endregion
        #region Constructors
        public Splitter()
        {
        }
        #endregion

        #region Public Properties
        public string SplitterName
        {
            get { return mSplitterName; }
            set { mSplitterName = value; }
        }
        public string Xon
        {
            get { return mXon; }
            set { mXon = value; }
        }
        public string Xoff
        {
            get { return mXoff; }
            set { mXoff = value; }
        }
        public string Yon
        {
            get { return mYon; }
            set { mYon = value; }
        }
        public string Yoff
        {
            get { return mYoff; }
            set { mYoff = value; }
        }
        #endregion

    }
}
