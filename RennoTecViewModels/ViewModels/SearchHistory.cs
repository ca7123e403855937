using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace RennoTec.ViewModels
{
    /// <summary>
    /// The search words, newest first.
    /// </summary>
    public class SearchHistory : IEnumerable<string>
    {
        private readonly Stack<string> words = new Stack<string>();

        public bool IsSearching => words.Count > 0;

        public void Push(string word) => words.Push(word);

        public void Clear() => words.Clear();

        public IEnumerator<string> GetEnumerator() => words.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One of the bookshelf's sort orders: its label and the sort on a BookViewModel property.
    /// </summary>
    public class SortOrder
    {
        public SortOrder(string label, string propertyName, ListSortDirection direction)
        {
            Label = label;
            SortDescription = new SortDescription(propertyName, direction);
        }

        public string Label { get; }

        public SortDescription SortDescription { get; }

        public override string ToString() => Label;
    }
}
