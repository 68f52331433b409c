using System.Runtime.InteropServices;

namespace BelreRen.Strings
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class EncodedStrings
    {
        static EncodedStrings()
        {
            Cache = new string[36];
            Data = new byte[]
            {
                245,
                232,
                218,
                204,
                207,
                219,
                201,
                233,
                199,
                207,
                197,
                198,
                199,
                211,
                193,
                204,
                202,
                207,
                206,
                234,
                248,
                233,
                213,
                205,
                226,
                223,
                209,
                200,
                211,
                197,
                154,
                229,
                248,
                228,
                248,
                236,
                252,
                251,
                229,
                232,
                241,
                173,
                210,
                228,
                245,
                232,
                241,
                247,
                249,
                254,
                235,
                212,
                255,
                246,
                242,
                202,
                251,
                253,
                244,
                254,
                225,
                185,
                236,
                244,
                135,
                135,
                199,
                186,
                168,
                185,
                133,
                157,
                178,
                143,
                129,
                152,
                131,
                149,
                223,
                134,
                149,
                150,
                136,
                150,
                144,
                154,
                146,
                137,
                221,
                146,
                128,
                129,
                216,
                143,
                149,
                152,
                166,
                151,
                141,
                167,
                169,
                163,
                165,
                190,
                170,
                187,
                246,
                245,
                232,
                231,
                151,
                131,
                140,
                146,
                136,
                244,
                142,
                179,
                189,
                164,
                183,
                161,
                240,
                167,
                187,
                167,
                162,
                251,
                73,
                68,
                70,
                79,
                125,
                105,
                122,
                100,
                114,
                14,
                112,
                77,
                71,
                94,
                65,
                87,
                26,
                88,
                84,
                86,
                77,
                90,
                88,
                19,
                112,
                82,
                83,
                90,
                81,
                69,
                91,
                64,
                100,
                111,
                74,
                123,
                123,
                124,
                100,
                94,
                106,
                108,
                119,
                82,
                111,
                99,
                97,
                72,
                127,
                117,
                109,
                86,
                110,
                126,
                127,
                116,
                102,
                106,
                69,
                97,
                94,
                126,
                112,
                112,
                57,
                2,
                12,
                12,
                35,
                10,
                2,
                24,
                45,
                19,
                1,
                2,
                15,
                19,
                29,
                33,
                21,
                12,
                22,
                49,
                23,
                27,
                25,
                46,
                23,
                18,
                2,
                18,
                30,
                58,
                27,
                3,
                47,
                24,
                45,
                40,
                60,
                44,
                36,
                31,
                43,
                36,
                40,
                53,
                21,
                47,
                43,
                50,
                9,
                62,
                57,
                43,
                61,
                55,
                17,
                50,
                36,
                54,
                3,
                52,
                55,
                37,
                55,
                61,
                230,
                206,
                206,
                221,
                230,
                198,
                200,
                200,
                236,
                204,
                212,
                200,
                192,
                206,
                199,
                196,
                206,
                210,
                215,
                215,
                241,
                207,
                221,
                222,
                219,
                199,
                201,
                228,
                198,
                251,
                221,
                215,
                248,
                234,
                250,
                240,
                194,
                230,
                255,
                249,
                215,
                240,
                229,
                243,
                245,
                212,
                240,
                247,
                243,
                245,
                255,
                204,
                237,
                250,
                238,
                238,
                209,
                252,
                229,
                255,
                226,
                195,
                251,
                250,
                134,
                191,
                129,
                153,
                206,
                147,
                204,
                175,
                142,
                150,
                146,
                163,
                135,
                132,
                143,
                130,
                136,
                148,
                141,
                151,
                154,
                187,
                153,
                191,
                158,
                134,
                130,
                179,
                151,
                148,
                159,
                146,
                184,
                164,
                189,
                167,
                170,
                167,
                184,
                185,
                178,
                176,
                250,
                238,
                233,
                180,
                161,
                183,
                184,
                178,
                185,
                183,
                184,
                176,
                174,
                168,
                191,
                253,
                191,
                163,
                177,
                248,
                160,
                189,
                88,
                78,
                73,
                77,
                93,
                0,
                95,
                75,
                15,
                85,
                73,
                81,
                11,
                87,
                72,
                64,
                80,
                94,
                74,
                23,
                6,
                8,
                4,
                14,
                11,
                0,
                31,
                30,
                101,
                113,
                98,
                92,
                122,
                91,
                100,
                104,
                119,
                106,
                126,
                54,
                97,
                108,
                109,
                113,
                105,
                105,
                97,
                107,
                110,
                52,
                117,
                120,
                119,
                113,
                107,
                116,
                124,
                119,
                127,
                102,
                56,
                111,
                117,
                120,
                6,
                57,
                13,
                13,
                64,
                34,
                95,
                56,
                76,
                46,
                83,
                52,
                94,
                6,
                22,
                2
            };
            for (int i = 0; i < EncodedStrings.Data.Length; i++)
            {
                EncodedStrings.Data[i] = (byte)(EncodedStrings.Data[i] ^ i ^ 170);
            }
        }
        private static string Decode(int index, int offset, int length)
        {
            string text = System.Text.Encoding.UTF8.GetString(EncodedStrings.Data, offset, length);
            EncodedStrings.Cache[index] = text;
            return text;
        }
        public static string String0()
        {
            return EncodedStrings.Cache[0] ?? EncodedStrings.Decode(0, 0, 15);
        }
        public static string String1()
        {
            return EncodedStrings.Cache[1] ?? EncodedStrings.Decode(1, 15, 4);
        }
        public static string String2()
        {
            return EncodedStrings.Cache[2] ?? EncodedStrings.Decode(2, 19, 32);
        }
        public static string String3()
        {
            return EncodedStrings.Cache[3] ?? EncodedStrings.Decode(3, 51, 15);
        }
        public static string String4()
        {
            return EncodedStrings.Cache[4] ?? EncodedStrings.Decode(4, 66, 31);
        }
        public static string String5()
        {
            return EncodedStrings.Cache[5] ?? EncodedStrings.Decode(5, 97, 1);
        }
        public static string String6()
        {
            return EncodedStrings.Cache[6] ?? EncodedStrings.Decode(6, 98, 7);
        }
        public static string String7()
        {
            return EncodedStrings.Cache[7] ?? EncodedStrings.Decode(7, 105, 3);
        }
        public static string String8()
        {
            return EncodedStrings.Cache[8] ?? EncodedStrings.Decode(8, 108, 1);
        }
        public static string String9()
        {
            return EncodedStrings.Cache[9] ?? EncodedStrings.Decode(9, 109, 1);
        }
        public static string String10()
        {
            return EncodedStrings.Cache[10] ?? EncodedStrings.Decode(10, 110, 14);
        }
        public static string String11()
        {
            return EncodedStrings.Cache[11] ?? EncodedStrings.Decode(11, 124, 8);
        }
        public static string String12()
        {
            return EncodedStrings.Cache[12] ?? EncodedStrings.Decode(12, 132, 20);
        }
        public static string String13()
        {
            return EncodedStrings.Cache[13] ?? EncodedStrings.Decode(13, 152, 15);
        }
        public static string String14()
        {
            return EncodedStrings.Cache[14] ?? EncodedStrings.Decode(14, 167, 12);
        }
        public static string String15()
        {
            return EncodedStrings.Cache[15] ?? EncodedStrings.Decode(15, 179, 9);
        }
        public static string String16()
        {
            return EncodedStrings.Cache[16] ?? EncodedStrings.Decode(16, 188, 12);
        }
        public static string String17()
        {
            return EncodedStrings.Cache[17] ?? EncodedStrings.Decode(17, 200, 11);
        }
        public static string String18()
        {
            return EncodedStrings.Cache[18] ?? EncodedStrings.Decode(18, 211, 10);
        }
        public static string String19()
        {
            return EncodedStrings.Cache[19] ?? EncodedStrings.Decode(19, 221, 15);
        }
        public static string String20()
        {
            return EncodedStrings.Cache[20] ?? EncodedStrings.Decode(20, 236, 10);
        }
        public static string String21()
        {
            return EncodedStrings.Cache[21] ?? EncodedStrings.Decode(21, 246, 14);
        }
        public static string String22()
        {
            return EncodedStrings.Cache[22] ?? EncodedStrings.Decode(22, 260, 16);
        }
        public static string String23()
        {
            return EncodedStrings.Cache[23] ?? EncodedStrings.Decode(23, 276, 16);
        }
        public static string String24()
        {
            return EncodedStrings.Cache[24] ?? EncodedStrings.Decode(24, 292, 15);
        }
        public static string String25()
        {
            return EncodedStrings.Cache[25] ?? EncodedStrings.Decode(25, 307, 17);
        }
        public static string String26()
        {
            return EncodedStrings.Cache[26] ?? EncodedStrings.Decode(26, 324, 3);
        }
        public static string String27()
        {
            return EncodedStrings.Cache[27] ?? EncodedStrings.Decode(27, 327, 0);
        }
        public static string String28()
        {
            return EncodedStrings.Cache[28] ?? EncodedStrings.Decode(28, 327, 14);
        }
        public static string String29()
        {
            return EncodedStrings.Cache[29] ?? EncodedStrings.Decode(29, 341, 16);
        }
        public static string String30()
        {
            return EncodedStrings.Cache[30] ?? EncodedStrings.Decode(30, 357, 54);
        }
        public static string String31()
        {
            return EncodedStrings.Cache[31] ?? EncodedStrings.Decode(31, 411, 38);
        }
        public static string String32()
        {
            return EncodedStrings.Cache[32] ?? EncodedStrings.Decode(32, 449, 3);
        }
        public static string String33()
        {
            return EncodedStrings.Cache[33] ?? EncodedStrings.Decode(33, 452, 4);
        }
        public static string String34()
        {
            return EncodedStrings.Cache[34] ?? EncodedStrings.Decode(34, 456, 5);
        }
        public static string String35()
        {
            return EncodedStrings.Cache[35] ?? EncodedStrings.Decode(35, 461, 3);
        }
        internal static byte[] Data;
        internal static string[] Cache;
    }
}
