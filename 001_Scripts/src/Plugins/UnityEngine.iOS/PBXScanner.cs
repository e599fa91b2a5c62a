using System;

namespace UnityEditor.iOS.Xcode2.PBX
{
    internal enum TokenType
    {
        /// <summary>
        /// EOF is zero, so a default TokenType reads as end of file.
        /// </summary>
        EOF,     // end of file
        Invalid, // invalid token
        String,
        QuotedString,
        Comment, // concantenated comments
        Semicolon,
        Comma,
        Eq,   // not ==
        LParen,
        RParen,
        LBrace,
        RBrace,
    }
} // namespace UnityEditor.iOS.Xcode2.PBX
