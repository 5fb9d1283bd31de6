/*
 * Holds one node of a folder hierarchy for a bound tree view. Each node carries its ID, label and
 * path data, and it nests further nodes in Children, which starts out null. Selection and
 * expansion state raise change notifications so the view can follow them.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BrariTia.Entity
{
    public class FolderTree : INotifyPropertyChanged
    {
        //文件夹ID
        public int ID { get; set; }
        //文件夹名称
        public string Label { get; set; } = string.Empty;
        //路劲简称
        public List<string> Path { get; set; } = new List<string>();
        //ID路径
        public string IDPath { get; set; } = string.Empty;
        //子级
        public List<FolderTree> Children { get; set; }

        private bool _IsSelected;
        //选中
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                // The event fires on every assignment, even when the value has not changed. If
                // nothing has subscribed, the null-conditional call does nothing.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        private bool _IsExpanded;
        //展开
        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                _IsExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


    }
}
