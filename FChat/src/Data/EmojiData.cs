/*
 * Maps emoji tag strings to image file paths and finds a known tag inside a piece of text. The
 * static dictionary emojiFileDict is the lookup table, and existsEmojiTag scans it against a
 * source string. Adding a tag means adding one entry here and a matching PNG at its relative path.
 */
using System;
using System.Collections.Generic;

namespace FChat.Data
{
    class EmojiData
    {
        /// <summary>
        /// Each key is "0x" followed by five hex digits, seven characters in all. Its value is the
        /// relative path emoji/emoji_&lt;same digits&gt;.png. Because every key has the same
        /// length, no key can appear inside another, so a longer tag never hides a shorter one.
        /// </summary>
        public static Dictionary<string, string> emojiFileDict = new Dictionary<string, string>
        {
            {"0x1f440","emoji/emoji_1f440.png"},
{"0x1f442","emoji/emoji_1f442.png"},
{"0x1f443","emoji/emoji_1f443.png"},
{"0x1f444","emoji/emoji_1f444.png"},
{"0x1f445","emoji/emoji_1f445.png"},
{"0x1f446","emoji/emoji_1f446.png"},
{"0x1f447","emoji/emoji_1f447.png"},
{"0x1f448","emoji/emoji_1f448.png"},
{"0x1f449","emoji/emoji_1f449.png"},
{"0x1f450","emoji/emoji_1f450.png"},
{"0x1f451","emoji/emoji_1f451.png"},
{"0x1f452","emoji/emoji_1f452.png"},
{"0x1f453","emoji/emoji_1f453.png"},
{"0x1f454","emoji/emoji_1f454.png"},
{"0x1f455","emoji/emoji_1f455.png"},
{"0x1f456","emoji/emoji_1f456.png"},
{"0x1f457","emoji/emoji_1f457.png"},
{"0x1f458","emoji/emoji_1f458.png"},
{"0x1f459","emoji/emoji_1f459.png"},
{"0x1f460","emoji/emoji_1f460.png"},
{"0x1f461","emoji/emoji_1f461.png"},
{"0x1f462","emoji/emoji_1f462.png"},
{"0x1f463","emoji/emoji_1f463.png"},
{"0x1f466","emoji/emoji_1f466.png"},
{"0x1f467","emoji/emoji_1f467.png"},
{"0x1f468","emoji/emoji_1f468.png"},
{"0x1f469","emoji/emoji_1f469.png"},
{"0x1f470","emoji/emoji_1f470.png"},
{"0x1f471","emoji/emoji_1f471.png"},
{"0x1f472","emoji/emoji_1f472.png"},
{"0x1f473","emoji/emoji_1f473.png"},
{"0x1f474","emoji/emoji_1f474.png"},
{"0x1f475","emoji/emoji_1f475.png"},
{"0x1f476","emoji/emoji_1f476.png"},
{"0x1f477","emoji/emoji_1f477.png"},
{"0x1f478","emoji/emoji_1f478.png"},
{"0x1f480","emoji/emoji_1f480.png"},
{"0x1f481","emoji/emoji_1f481.png"},
{"0x1f482","emoji/emoji_1f482.png"},
{"0x1f483","emoji/emoji_1f483.png"},
{"0x1f484","emoji/emoji_1f484.png"},
{"0x1f485","emoji/emoji_1f485.png"},
{"0x1f486","emoji/emoji_1f486.png"},
{"0x1f487","emoji/emoji_1f487.png"},
{"0x1f488","emoji/emoji_1f488.png"},
{"0x1f489","emoji/emoji_1f489.png"},
{"0x1f490","emoji/emoji_1f490.png"},
{"0x1f491","emoji/emoji_1f491.png"},
{"0x1f492","emoji/emoji_1f492.png"},
{"0x1f493","emoji/emoji_1f493.png"},
{"0x1f494","emoji/emoji_1f494.png"},
{"0x1f495","emoji/emoji_1f495.png"},
{"0x1f496","emoji/emoji_1f496.png"},
{"0x1f497","emoji/emoji_1f497.png"},
{"0x1f498","emoji/emoji_1f498.png"},
{"0x1f499","emoji/emoji_1f499.png"},
{"0x1f600","emoji/emoji_1f600.png"},
{"0x1f601","emoji/emoji_1f601.png"},
{"0x1f602","emoji/emoji_1f602.png"},
{"0x1f603","emoji/emoji_1f603.png"},
{"0x1f604","emoji/emoji_1f604.png"},
{"0x1f605","emoji/emoji_1f605.png"},
{"0x1f606","emoji/emoji_1f606.png"},
{"0x1f607","emoji/emoji_1f607.png"},
{"0x1f608","emoji/emoji_1f608.png"},
{"0x1f609","emoji/emoji_1f609.png"},
{"0x1f610","emoji/emoji_1f610.png"},
{"0x1f611","emoji/emoji_1f611.png"},
{"0x1f612","emoji/emoji_1f612.png"},
{"0x1f613","emoji/emoji_1f613.png"},
{"0x1f614","emoji/emoji_1f614.png"},
{"0x1f615","emoji/emoji_1f615.png"},
{"0x1f616","emoji/emoji_1f616.png"},
{"0x1f617","emoji/emoji_1f617.png"},
{"0x1f618","emoji/emoji_1f618.png"},
{"0x1f619","emoji/emoji_1f619.png"},
{"0x1f620","emoji/emoji_1f620.png"},
{"0x1f621","emoji/emoji_1f621.png"},
{"0x1f622","emoji/emoji_1f622.png"},
{"0x1f623","emoji/emoji_1f623.png"},
{"0x1f624","emoji/emoji_1f624.png"},
{"0x1f625","emoji/emoji_1f625.png"},
{"0x1f626","emoji/emoji_1f626.png"},
{"0x1f627","emoji/emoji_1f627.png"},
{"0x1f628","emoji/emoji_1f628.png"},
{"0x1f629","emoji/emoji_1f629.png"},
{"0x1f630","emoji/emoji_1f630.png"},
{"0x1f631","emoji/emoji_1f631.png"},
{"0x1f632","emoji/emoji_1f632.png"},
{"0x1f633","emoji/emoji_1f633.png"},
{"0x1f634","emoji/emoji_1f634.png"},
{"0x1f635","emoji/emoji_1f635.png"},
{"0x1f636","emoji/emoji_1f636.png"},
{"0x1f637","emoji/emoji_1f637.png"},
        };


        /// <summary>
        /// 搜索字符串中是否存在表情
        /// 如果存在 则返回表情的字符串
        /// </summary>
        /// <param name="source"></param>
        /// <returns>表情的字符串</returns>
        public static string existsEmojiTag(string source)
        {
            // Stays null when no key is found, and null is the not-found result callers receive.
            string emojiTag = null;
            // Keys are tested in the dictionary's enumeration order, not by position in source,
            // and the loop stops at the first hit. So when source holds several tags only one is
            // returned. For "a0x1f602b0x1f440" the result is whichever of the two keys is
            // enumerated first, not necessarily 0x1f602.
            foreach (var item in emojiFileDict)
            {
                // IndexOf(string) does a culture-sensitive search. A null source throws
                // NullReferenceException here, and this method does not catch it.
                if (source.IndexOf(item.Key) >= 0)
                {
                    emojiTag = item.Key;
                    break;
                }
            }
            return emojiTag;
        }
    }
}
