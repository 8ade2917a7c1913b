/*
 * Holds a fixed set of emoji strings for a picker or input list. Each instance builds its own new
 * list when it is constructed.
 */
using System.Collections.Generic;
using Elronia.Models;

namespace Elronia.Data
{
    public class Emojis
    {
        public List<string> EmojiList { get; private set; }

        public Emojis()
        {
            ConstructEmojiList();
        }

        private void ConstructEmojiList()
        {
            // A new list is created on every construction, and items keep the order in which they
            // are added here, which is also the order callers see.
            EmojiList = new List<string>();
            EmojiList.Add("😀");
            EmojiList.Add("😭");
            EmojiList.Add("😡");
            EmojiList.Add("😱");
            EmojiList.Add("😁");
            EmojiList.Add("😂");
            EmojiList.Add("😅");
            EmojiList.Add("😆");
            EmojiList.Add("😉");
            EmojiList.Add("😊");
            EmojiList.Add("😎");
            EmojiList.Add("😍");
            EmojiList.Add("😘");
            EmojiList.Add("😔");
            EmojiList.Add("😐");
            EmojiList.Add("😥");
            EmojiList.Add("😯");
            EmojiList.Add("😫");
            EmojiList.Add("😴");
            EmojiList.Add("😜");
            EmojiList.Add("😒");
            EmojiList.Add("😓");
            EmojiList.Add("😑");
            EmojiList.Add("😲");
            EmojiList.Add("😳");
            EmojiList.Add("😇");
            EmojiList.Add("😈");
            EmojiList.Add("😷");
            EmojiList.Add("👻");

        }
    }
}
