/*
 * Two nested data types with no logic. A model pairs a field name with a list of items, and each
 * item is a title and content pair.
 */
using System.Collections.Generic;

namespace BrariTia.Entity.CusImport
{
    public class MultipleInputDAO
    {
        public class MultipleInputModel
        {
            /// <summary>
            /// Leaves FieldName and ItemList null until set.
            /// </summary>
            public MultipleInputModel()
            {

            }

            public MultipleInputModel(string fieldName, IList<MultipleInputItem> itemList)
            {
                this.FieldName = fieldName;
                // Stores the caller's list by reference, so later changes to that list show here.
                this.ItemList = itemList;
            }

            public string FieldName { get; set; }

            public IList<MultipleInputItem> ItemList { get; set; }
        }

        public class MultipleInputItem
        {
            public MultipleInputItem(string title, string content)
            {
                this.Title = title;
                this.Content = content;
            }

            public string Title { get; set; }

            public string Content { get; set; }
        }

    }
}
