/*
 * Requests for the notepad: a paged, filtered list, plus adding, updating and deleting notes and
 * adding and deleting note tags. Each class extends a shared base request, and flags travel as 0/1
 * integers rather than booleans.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace telvolia.Services.Models
{
    public class NotepadListReq : BasePageReq
    {
        /// <summary>
        /// DefaultValue only records the default for tools that read attributes; the initializer is
        /// what sets the empty string.
        /// </summary>
        [DefaultValue("")]
        public string Keyword { get; set; } = string.Empty;

        public int FilterType { get; set; }             // 0: 全部, 1: 置顶, 2: 无标签, 3: 按标签
        public long NotepadTagNo { get; set; }          // FilterType 为 3 时使用
        public int ListType { get; set; }               // 0: 我的, 1/2: 共享
    }

    public class NotepadAddReq : BaseReq
    {
        public string Title { get; set; } = string.Empty;
        public string ContentText { get; set; } = string.Empty;
        public int IsPinned { get; set; }               // 0/1
        public int IsShared { get; set; }               // 0/1
        public int IsEdited { get; set; }               // 0/1, 共享后他人可编辑
        public List<long> NotepadTagNos { get; set; } = new List<long>();
    }

    public class NotepadUpdateReq : BaseReq
    {
        /// <summary>
        /// Identifies the note; the other fields carry its new values.
        /// </summary>
        public long NotepadNo { get; set; }
        public string Title { get; set; } = string.Empty;
        public string ContentText { get; set; } = string.Empty;
        /// <summary>
        /// IsPinned is not nullable, so an update always sends a pin value, 0 when left unset.
        /// </summary>
        public int IsPinned { get; set; }

        /// <summary>
        /// Null leaves the stored value unchanged.
        /// </summary>
        public int? IsShared { get; set; }
        /// <summary>
        /// Nullable like IsShared, so an update can go without a value here.
        /// </summary>
        public int? IsEdited { get; set; }
        public List<long> NotepadTagNos { get; set; } = new List<long>();
    }

    public class NotepadDeleteReq : BaseReq
    {
        public long NotepadNo { get; set; }
    }

    public class NotepadTagAddReq : BaseReq
    {
        public string TagName { get; set; } = string.Empty;
    }

    public class NotepadTagDeleteReq : BaseReq
    {
        public long NotepadTagNo { get; set; }
    }
}
