using System.Collections.Generic;

namespace EvteMex.Core
{
    /// <summary>
    /// 敏感词树（DFA）的一个节点。
    /// </summary>
    public class TreeNode
    {
        private readonly Dictionary<char, TreeNode> subNodes = new Dictionary<char, TreeNode>();
        private bool keyWordsEnd = false;

        /// <summary>
        /// 没有该字的子节点时返回 null。
        /// </summary>
        public TreeNode GetSubNode(char c)
        {
            TreeNode node;
            return this.subNodes.TryGetValue(c, out node) ? node : null;
        }

        public void AddSubNode(char c, TreeNode node)
        {
            this.subNodes[c] = node;
        }

        public void SetKeyWordsEnd(bool end)
        {
            this.keyWordsEnd = end;
        }

        /// <summary>
        /// 是否为某个敏感词的最后一个字。
        /// </summary>
        public bool IsKeyWordsEnd()
        {
            return this.keyWordsEnd;
        }
    }
}
