/*
 * Holds one hotkey as display text plus numeric codes. SetFsModifiers and SetVk each fill a text
 * and number pair together, and GetString joins the text parts. Public setters and an empty
 * constructor let serialized instances be restored without those methods.
 */
using System;
using OMCS.Passive;

namespace GaltaVex
{
    [Serializable]
    public class HotKeyModel
    {
        private const string KeySeparator = "[unreadable-7840]";
        private const string ControlModifierName = "[unreadable-7850]";
        private const string ShiftModifierName = "[unreadable-7868]";
        private const string AltModifierName = "[unreadable-7882]";

        public string fsModifiersStr { get; set; }

        public uint fsModifiers { get; set; }

        public string vkStr { get; set; }

        public uint vk { get; set; }

        public string GetString()
        {
            string text = "";
            if (ExtenseMethod.NotN(fsModifiersStr))
                text = fsModifiersStr;

            if (ExtenseMethod.NotN(vkStr))
            {
                // The separator is added only when modifier text was kept, so a lone key shows no
                // leading separator.
                if (ExtenseMethod.NotN(text))
                    text = text + KeySeparator + vkStr;
                else
                    text = vkStr;
            }
            return text;
        }

        internal void SetVk(System.Windows.Input.Key v)
        {
            vkStr = v.ToString();
            // KeyInterop turns the WPF Key into a Win32 virtual-key code; the enum name is stored
            // for display.
            vk = (uint)System.Windows.Input.KeyInterop.VirtualKeyFromKey(v);
        }

        internal void SetFsModifiers(string v)
        {
            fsModifiersStr = v.ToString();

            // Names match exactly and only one modifier is kept (control 2, shift 4, alt 1);
            // unmatched text still gets stored but yields 0.
            if (v == ControlModifierName)
            {
                fsModifiers = 2;
                return;
            }

            if (v == ShiftModifierName)
            {
                fsModifiers = 4;
                return;
            }

            if (v == AltModifierName)
            {
                fsModifiers = 1;
                return;
            }

            fsModifiers = 0;
        }

        public HotKeyModel()
        {
        }
    }
}
