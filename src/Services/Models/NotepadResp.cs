/*
 * Response shapes for notes and note tags. Each list pairs a Total with a Datas list that starts
 * empty, and each note carries its tags as NotepadTagInfo items, the same type the tag list uses.
 */
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class NotepadListResp
    {
        public int Total { get; set; }
        public List<NotepadInfo> Datas { get; set; } = new List<NotepadInfo>();
    }

    public class NotepadInfo
    {
        public long NotepadNo { get; set; }
        public string Title { get; set; } = string.Empty;
        public string ContentText { get; set; } = string.Empty;
        public int IsPinned { get; set; }               // 0/1
        public int IsShared { get; set; }               // 0/1
        public int IsEdited { get; set; }               // 0/1
        /// <summary>
        /// Starts empty, so a note with no tags has an empty list, not null.
        /// </summary>
        public List<NotepadTagInfo> Tags { get; set; } = new List<NotepadTagInfo>();
    }

    public class NotepadTagListResp
    {
        public int Total { get; set; }
        public List<NotepadTagInfo> Datas { get; set; } = new List<NotepadTagInfo>();
    }

    public class NotepadTagInfo
    {
        public long NotepadTagNo { get; set; }
        public string TagName { get; set; } = string.Empty;
    }
}
