/*
 * Builds the API 7 messages as WaitableRevealMessage objects. Each factory method returns a new
 * message tagged with the caller's id. Methods that take arguments write them into PayLoad: single
 * bytes go in unchanged. Each short value becomes two bytes through BitConverter.GetBytes, is
 * passed through ByteArrayExtensions.FixEndianess with false, and is appended in parameter order.
 * The class holds no fields, so calls are independent and can be made in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using TALVONIA.Reveal;

namespace TALVONIA.API07WaitableMessages
{
    public  class API007WaitableMessages
    {

        /// <summary>
        /// Get header basic information
        /// </summary>
        public WaitableRevealMessage GetSettingFileInfo(string id)
        {

            // Opcode 11 with an empty payload. IsFeedback and IgnoreLength are both set, as in
            // most factories here; the GetRequest methods further down set IsFeedback to false
            // instead.
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 11,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };

            return m;
        }

        public WaitableRevealMessage GetSettingFileData(string id )
        {

            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 12,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };
            return m;

        }

        /// <summary>
        /// Uses opcode 18 with an empty payload.
        /// </summary>
        public WaitableRevealMessage GetFlashAlignment(string id)
        {

            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 18,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,

            };
            return m;

        }

        public WaitableRevealMessage GetHMISettingFileData(string id,byte[] offset)
        {

            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 12,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,


            };
            return m;

        }

        /// <summary>
        /// The one-byte settingFileId is the whole payload under opcode 19, the same opcode
        /// GetRequestSettingsFileInfoByID uses with IsFeedback false.
        /// </summary>
        public WaitableRevealMessage GetSettingFileInfoById(string id, byte settingFileId)
        {

            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 19,
                IsFeedback = true,
                PayLoad = new List<byte>() { settingFileId },
                IgnoreLength = true,
            };

            return m;
        }

        public WaitableRevealMessage GetSettingFileDataById(string id, byte settingFileId, byte[] offset, byte[] size)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 20,
                IsFeedback = true,
                IgnoreLength = true,
            };

            // The payload is settingFileId followed by the bytes of offset in array order, so a
            // 4-byte offset gives a 5-byte payload under opcode 20.
            var list = new List<byte>();
            list.Add(settingFileId);
            list.AddRange(offset);
            
            m.PayLoad = new List<byte>(list.ToArray());

            return m;
        }

        /// <summary>
        /// Opcode 20 with IsFeedback false. Neither PayLoad nor IgnoreLength is assigned here, so
        /// both keep the values the WaitableRevealMessage constructor gives them.
        /// </summary>
        internal WaitableRevealMessage GetRequestSettingFileDataById(string id )
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 20,
                IsFeedback = false

            };

            return m;
        }

        /// <summary>
        /// Request form of opcode 6, carrying only segmentId as payload.
        /// </summary>
        public WaitableRevealMessage GetRequestSegmentInfo(string id, byte segmentId)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 6,
                IsFeedback = false,
                PayLoad = new List<byte>() { segmentId }
            };

            return m;
        }

        public WaitableRevealMessage GetRequestSegmentData(string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 8,
                IsFeedback = false,
            };

            return m;
        }

        public WaitableRevealMessage GetSettingFileDisplacementInfo(string id, short pointerId, short displacement)
        {

            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 21,
                IsFeedback = true,
                IgnoreLength = true
                };

            // pointerId comes first, then displacement, two bytes each, so the payload is always
            // four bytes. For example, pointerId 1 and displacement 2 yield the two bytes of 1
            // followed by the two bytes of 2, in the order FixEndianess returns for the false
            // flag.
            var list = new List<byte>();
            list.AddRange(ByteArrayExtensions.FixEndianess(BitConverter.GetBytes(pointerId),false));
            list.AddRange(ByteArrayExtensions.FixEndianess(BitConverter.GetBytes(displacement),false));

            m.PayLoad = new List<byte>(list.ToArray());

            return m;
        }

        internal WaitableRevealMessage GetSettingFileDisplacementData(string id, short pointerId,short displacement, short offset, byte displacementSize)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 22,
                IsFeedback = true,
                 IgnoreLength = true,
           
              
            };

            // The layout is pointerId, displacement and offset at two bytes each, then
            // displacementSize as one byte, so the payload is seven bytes in all.
            var list = new List<byte>();
            list.AddRange(ByteArrayExtensions.FixEndianess(BitConverter.GetBytes(pointerId),false));
            list.AddRange(ByteArrayExtensions.FixEndianess(BitConverter.GetBytes(displacement),false));
            list.AddRange(ByteArrayExtensions.FixEndianess(BitConverter.GetBytes(offset),false));
            list.Add(displacementSize);

            m.PayLoad = new List<byte>(list.ToArray());
           
            

            return m;
        }

        internal WaitableRevealMessage GetRequestSettingsFileInfoByID(string id,  byte sectionId)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 19,
                IsFeedback = false,
                
            };

            // Appends sectionId to the PayLoad list already on the message rather than assigning a
            // new list, unlike the factories above.
            m.PayLoad.Add(sectionId);

            return m;
        }

        /// <summary>
        /// OpCode 17 used on feedback 
        /// </summary>
        internal WaitableRevealMessage FlashProcessDone(string id, byte opcode)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 7,
                OpCode = 17,
                IsFeedback = true,
            };

            // The message is always opcode 17, and the opcode argument is only data:
            // FlashProcessDone(id, 12) carries the single byte 12 as payload under opcode 17.
            m.PayLoad.Add(opcode);

            return m;
        }

	}
}
