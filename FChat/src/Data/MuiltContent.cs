/*
 * Splits a chat message string into an ordered list of segments, each holding its substring and a
 * type of Text or Emoji. EmojiData.existsEmojiTag picks the tag to cut at, and the text around
 * each tag becomes separate Text segments.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace FChat.Data
{
    class MuiltContent
    {
        public MuiltContentType contentType;
        public string content { get; set; }

        /// <summary>
        /// 递归分隔消息中的表情
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static List<MuiltContent> splitMuiltContent(string source)
        {
            List<MuiltContent> lm = new List<MuiltContent>();
            // Null or empty input returns an empty list, not null.
            if (string.IsNullOrEmpty(source))
            {
                return lm;
            }
            string ss = source;

            while (true)
            {
                string emoji = EmojiData.existsEmojiTag(ss);
                if (emoji == null)
                {
                    if (string.IsNullOrEmpty(ss))
                    {
                        break;
                    }
                    else
                    {
                        MuiltContent t = new MuiltContent();
                        t.content = ss;
                        t.contentType = MuiltContentType.Text;
                        lm.Add(t);
                        break;
                    }
                }
                else
                {
                    int x = ss.IndexOf(emoji);
                    if (x > 0)
                    {
                        // The text before the found tag is split again recursively, because it may
                        // hold tags other than the one returned; for "A" + tag + "B" this gives
                        // Text "A", Emoji tag, then the loop continues on "B".
                        List<MuiltContent> list = splitMuiltContent(ss.Substring(0, x));
                        lm.AddRange(list);
                    }
                    MuiltContent mc = new MuiltContent();
                    mc.content = emoji;
                    mc.contentType = MuiltContentType.Emoji;
                    lm.Add(mc);
                    // The loop resumes on the text after the tag and stops when no tag remains,
                    // adding any non-empty leftover as one Text segment.
                    ss = ss.Substring(x + emoji.Length);
                }
            }
            return lm;
        }


        public MuiltContent()
        {
        }
    }
}
