/*
 * Masks or detects listed words in text using a character tree built by Initialize: each word is
 * inserted character by character, skipping symbol characters, and its last node is marked as a
 * word end. Filter and ExistSensitiveWord both walk the tree from each start position, restarting
 * one character later on a mismatch; Filter replaces the first word end it reaches with stars,
 * while ExistSensitiveWord returns true on it.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace EvteMex.Core
{
	public class SesitiveWordManager
	{
		static private SesitiveWordManager instance;
		static public SesitiveWordManager Instance 
		{ 
			get
			{
				if (instance == null)
				{
					instance = new SesitiveWordManager();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// Unlike Instance, each call returns a separate manager with its own tree.
		/// </summary>
		static public SesitiveWordManager CreateNewInstance()
		{
			return new SesitiveWordManager();
		}
		
		private ICollection<string> curWords;
		public ICollection<string> CurWords{get{return this.curWords;}}
		
		/// <summary>
		/// Replaces the whole tree, so words from an earlier call are dropped; CurWords then refers
		/// to the collection passed in.
		/// </summary>
		public void Initialize(ICollection<string> words)
		{
			rootNode = new TreeNode();
			
			//循环所有敏感词，构造出DFA算法
			foreach (string word in words)
			{
				AddSensitiveWord(word);
			}
			
			curWords = words;
		}
		
		//添加敏感词库中的词
		private void AddSensitiveWord(string words)
		{
			TreeNode tempNode =this.rootNode;
			for (int i = 0; i < words.Length; i++) 
			{
				char c = words[i];
				if (Char.IsSymbol(c)) { //过滤掉特殊
					continue;
				}
				TreeNode subNode = tempNode.GetSubNode(c); //获取指定key
				if (subNode == null) {
					subNode = new TreeNode();
					tempNode.AddSubNode(c, subNode);
				} 
				tempNode = subNode;
				if (i == words.Length - 1) {
					//设置敏感词仅到最后一个字符
					tempNode.SetKeyWordsEnd(true);
				}
			}
		}
		
		//过滤一次
		public string Filter(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			string replacement = "***";  //替换符
			StringBuilder result = new StringBuilder(); //定义字符容器
			TreeNode tempNode = rootNode; 
			int startBegin = 0;  //指定初始偏移量
			int currentStart = 0;//当前偏移量
			while (currentStart < text.Length) {
				
				char currentChar =text[currentStart];
				if (Char.IsSymbol(currentChar)) {
					if (tempNode == rootNode) {
						result.Append(currentChar);
						// A symbol seen before any match has started is copied through, and the
						// next match is counted from after it.
						startBegin++;
					}
					currentStart++;
					continue;
				}
				tempNode = tempNode.GetSubNode(currentChar); //获取文本字
				if (tempNode == null) {
					//不存在该词，则直接返回该词
					result.Append(text[startBegin]);
					// No word continues here, so the character at startBegin is kept and scanning
					// restarts one position later.
					startBegin++;
					currentStart = startBegin;
					tempNode = rootNode;
				} else if (tempNode.IsKeyWordsEnd()) {
					//存在该词，进行替换
					replacement = GetSensitiveWords(currentStart - startBegin + 1);  //获取当前敏感词长度数量的替换符
					// The star count spans from startBegin to the current character, including
					// symbols skipped inside the match; for the word "ab" in "xab", startBegin is
					// 1 and currentStart is 2, giving "**" and the output "x**".
					result.Append(replacement);
					currentStart = currentStart + 1;
					startBegin = currentStart; //跳出循环，进行下一个循环检测
					tempNode = rootNode;
				} else {
					//只是存在该词的某个字，继续进行循环
					++currentStart;
				}
			}
			//将不是敏感词的 添加到结果容器
			result.Append(text.Substring(startBegin));
			return result.ToString();
		}
		private string GetSensitiveWords(int count)
		{
			string replacement = "";
			for (int i = 0; i < count; i++) 
			{
				replacement = replacement + "*";
			}
			return replacement;
		}
		
		private TreeNode rootNode = new TreeNode();
		
		//判断是否存在
		public bool ExistSensitiveWord(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			//循环文本
			TreeNode tempNode = rootNode;
			int startBegin = 0;  //指定初始偏移量
			int currentStart = 0;//当前偏移量
			while (currentStart < text.Length) {
				char currentChar = text[currentStart];
				if (Char.IsSymbol(currentChar)) {
					if (tempNode == rootNode) {
						startBegin++;
					} 
					currentStart++;
					continue;
				}
				tempNode = tempNode.GetSubNode(currentChar); //在树节点中获取文本字
				if (tempNode == null) {
					//不存在该词
					startBegin++;
					currentStart = startBegin;
					tempNode = rootNode;
				} else if (tempNode.IsKeyWordsEnd()) {
					//存在
					return true;
				} else {
					//只是存在该词的某个字，继续进行循环
					++currentStart;
				}
			}
			return false;
		}
		
	}
}
