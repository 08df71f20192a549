/*
 * Builds random codes by drawing tokens, with replacement, from a comma-separated list, using one
 * Random shared by every instance.
 */
using System;
using System.Text;

namespace OKPlatform.Common
{
    public class RandomOperate
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// 从逗号分隔的字符集中随机取 length 个字符
        /// </summary>
        public string GetRandomCode(string allChar, int length)
        {
            string[] chars = allChar.Split(',');
            StringBuilder code = new StringBuilder(length);
            // Random is not thread-safe, so all draws on the shared instance are serialized by
            // this lock.
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    code.Append(chars[random.Next(chars.Length)]);
                }
            }
            return code.ToString();
        }
    }
}
