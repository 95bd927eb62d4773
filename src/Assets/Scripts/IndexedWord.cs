using System;
using System.Collections.Generic;

namespace Galranix
{
    /// <summary>
    /// Слово хода: текст, очки и позиции букв на поле
    /// </summary>
    [Serializable]
    public class IndexedWord
    {
        public string text;
        public int value;
        /// <summary>
        /// Initialised empty, so a new word can be filled without a null check.
        /// </summary>
        public List<letterPosition> positions = new List<letterPosition>();
    }
}
