/*
 * Turns diagnostic payloads into bytes and readable values, and checks readings against a test
 * script's acceptance criteria. The helpers chain by their types: GetBytes parses a
 * comma-separated hex list into bytes, GetDataBytes cuts a field out of a byte array,
 * ApplyConversion decodes that field into text by a response-type name, and ValidateResponse or
 * ValidateResponseForSuperNova compare such text with acceptable values and an exclusive tolerance
 * range. The integer and floating decoders reverse the bytes on a little-endian host, so they read
 * the input as big-endian. The small conversion helpers catch their own exceptions, log through
 * the ILoggerService resolved from AppFactory, and return a fixed fallback instead of throwing.
 */
namespace ServiceApp.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using ServiceApp.Core.Interface;
    using ServiceApp.Core.Model;

    /// <summary>
    /// Diag util.
    /// </summary>
    public static class DiagUtil
    {
        /// <summary>
        /// Static state shared by every caller of this class; it starts null, so readers must
        /// expect null until something assigns it.
        /// </summary>
        public static List<ModelDiagDetail> modelDiagDetailsList;

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns>The bytes.</returns>
        /// <param name="payLoads">Pay loads.</param>
        public static byte[] GetBytes(string payLoads)
        {
            // The list grows by one byte per non-empty entry, so null or all-empty input yields an
            // empty array rather than null.
            List<byte> byteList = new List<byte>();
            if (payLoads != null)
            {
                // Example: "0A,1F,,ff" splits into four entries; the empty third entry is skipped
                // and the others give {0x0A, 0x1F, 0xFF}.
                string[] array = payLoads.Split(',');
                if (array.Length > 0)
                {
                    foreach (string value in array)
                    {
                        if (string.IsNullOrEmpty(value) == false)
                        {
                            // Each entry is read as base 16; an entry that isn't hex, or is above
                            // FF, makes Convert.ToByte throw, and that exception leaves this
                            // method.
                            byteList.Add(Convert.ToByte(value, 16));
                        }
                    }
                }
            }

            return byteList.ToArray();
        }

        /// <summary>
        /// Applies the conversion.
        /// </summary>
        /// <returns>The conversion.</returns>
        /// <param name="dataBytes">Data bytes.</param>
        /// <param name="responseType">Response type.</param>
        public static string ApplyConversion(byte[] dataBytes, string responseType)
        {
            // Null or zero-length bytes, or a null or empty type, all yield an empty string rather
            // than null.
            string conversionResult = "";
            if (dataBytes != null && string.IsNullOrEmpty(responseType) == false
                && dataBytes.Count() > 0)
            {
                // The type name is matched case-insensitively, so "ASCII" and "Ascii" pick the
                // same decoder.
                switch (responseType.ToLowerInvariant())
                {
                    case "ascii":
                        conversionResult = ByteArray2Ascii(dataBytes);
                        break;

                    case "integer":
                        conversionResult = ByteArray2IntegerString(dataBytes);
                        break;

                    // Decimal uses the same integer decoder as integer, so {0x01, 0x02} gives
                    // "258" for both.
                    case "decimal":
                        conversionResult = ByteArray2IntegerString(dataBytes);
                        break;

                    case "double":
                        conversionResult = ByteArray2DoubleString(dataBytes);
                        break;

                    case "float":
                        conversionResult = ByteArray2FloatString(dataBytes);
                        break;
                    // Any other type name, including a misspelt one, falls back to dash-separated
                    // hex such as "0A-1F".
                    default:
                        conversionResult = ByteArray2HexString(dataBytes);
                        break;
                }
            }

            return conversionResult;
        }

        /// <summary>
        /// Bytes the array2 ascii.
        /// </summary>
        /// <returns>The array2 ascii.</returns>
        /// <param name="rawBytes">Raw bytes.</param>
        public static string ByteArray2Ascii(byte[] rawBytes)
        {
            if (rawBytes != null)
            {
                // The bytes are decoded as UTF-8, which matches ASCII for bytes below 0x80; higher
                // bytes are read as UTF-8 sequences or become replacement characters.
                return Encoding.UTF8.GetString(rawBytes, 0, rawBytes.Length);
            }

            return null;
        }

        /// <summary>
        /// Bytes the array2 integer string.
        /// </summary>
        /// <returns>The array2 integer string.</returns>
        /// <param name="inputArr">Input arr.</param>
        public static string ByteArray2IntegerString(byte[] inputArr)
        {
            if (inputArr != null)
            {
                // A copy is taken so that reversing it does not alter the caller's array.
                List<byte> byteArr = inputArr.ToList();

                // Reversing puts the last input byte first, so BitConverter on a little-endian
                // host reads the input as big-endian: {0x01, 0x02} becomes {0x02, 0x01}, which is
                // read as 0x0102 = 258.
                if (BitConverter.IsLittleEndian)
                {
                    byteArr.Reverse();
                }

                if (byteArr.Count <= 8 && byteArr.Count > 0)
                {
                    // An odd count is padded with a zero after the reversal, and that zero becomes
                    // the most significant byte: {0x01, 0x02, 0x03} becomes {0x03, 0x02, 0x01,
                    // 0x00}, read as Int32 66051, and a single 0xFF gives 255 rather than -1.
                    if (byteArr.Count % 2 == 1)
                    {
                        byteArr.Add((byte)0);
                    }

                    // After padding, the count is 2, 4, 6 or 8. Two, four and eight bytes are read
                    // as signed Int16, Int32 and Int64, so {0xFF, 0xFF} gives -1.
                    switch (byteArr.Count)
                    {
                        case 2: return BitConverter.ToInt16(byteArr.ToArray(), 0).ToString();
                        case 4: int convertedValue = BitConverter.ToInt32(byteArr.ToArray(), 0);
                            return convertedValue.ToString();

                        case 8: return BitConverter.ToInt64(byteArr.ToArray(), 0).ToString();

                        // Five or six input bytes reach six after padding and return the text
                        // "false".
                        default: return "false";
                    }
                }
                // Empty arrays and arrays longer than eight bytes return this message text instead
                // of a number; null returns null.
                return "Invalid Byte Array Length";
            }

            return null;
        }

        /// <summary>
        /// Bytes the array2 integer.
        /// </summary>
        /// <returns>The array2 integer.</returns>
        /// <param name="inputArr">Input arr.</param>
        public static long ByteArray2Integer(byte[] inputArr)
        {
            // Decodes exactly as ByteArray2IntegerString does but returns the number itself,
            // widened to long. Null, empty, longer than eight bytes and five or six bytes all
            // return -1. Example: {0x00, 0x2A} gives 42.
            if (inputArr != null)
            {
                List<byte> byteArr = inputArr.ToList();

                if (BitConverter.IsLittleEndian)
                {
                    byteArr.Reverse();
                }

                if (byteArr.Count <= 8 && byteArr.Count > 0)
                {
                    if (byteArr.Count % 2 == 1)
                    {
                        byteArr.Add((byte)0);
                    }

                    switch (byteArr.Count)
                    {
                        case 2: return BitConverter.ToInt16(byteArr.ToArray(), 0);
                        case 4: return BitConverter.ToInt32(byteArr.ToArray(), 0);
                        case 8: return BitConverter.ToInt64(byteArr.ToArray(), 0);
                        default: return -1;
                    }
                }
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Bytes the array2 hex string.
        /// </summary>
        /// <returns>The array2 hex string.</returns>
        /// <param name="inputArr">Input arr.</param>
        public static string ByteArray2HexString(byte[] inputArr)
        {
            if (inputArr != null)
            {
                // Yields uppercase pairs joined by dashes, e.g. {0x0A, 0xFF} gives "0A-FF"; an
                // empty array gives an empty string.
                return BitConverter.ToString(inputArr);
            }

            return null;
        }

        /// <summary>
        /// Bytes the array2 double string.
        /// </summary>
        /// <returns>The array2 double string.</returns>
        /// <param name="inputArr">Input arr.</param>
        public static string ByteArray2DoubleString(byte[] inputArr, int decimalPoints = 5)
        {
            if (inputArr != null)
            {
                List<byte> byteArr = inputArr.ToList();

                // As in the integer decoders, the reversal makes the input big-endian on a
                // little-endian host.
                if (BitConverter.IsLittleEndian)
                {
                    byteArr.Reverse();
                }

                if (byteArr.Count <= 8)
                {
                    // Short input is padded at the end of the reversed list, which adds zero
                    // high-order bytes, so {0x3F, 0xF0} does not mean 1.0. A full {0x3F, 0xF0, 0,
                    // 0, 0, 0, 0, 0} does, and an empty array reads as 0.
                    while (byteArr.Count < 8)
                    {
                        byteArr.Add((byte)0);
                    }
                }

                Math.Round(BitConverter.ToDouble(byteArr.ToArray(), 0), decimalPoints);

                return BitConverter.ToDouble(byteArr.ToArray(), 0).ToString();
            }

            return null;
        }

        /// <summary>
        /// Bytes the array2 float string.
        /// </summary>
        /// <returns>The array2 float string.</returns>
        /// <param name="inputArr">Input arr.</param>
        public static string ByteArray2FloatString(byte[] inputArr, int decimalPoints = 5)
        {
            if (inputArr != null)
            {
                List<byte> byteArr = inputArr.ToList();

                if (BitConverter.IsLittleEndian)
                {
                    byteArr.Reverse();
                }

                // Four bytes or fewer are padded with zero high-order bytes, and longer input is
                // read from its last four bytes. Example: {0x3F, 0xC0, 0x00, 0x00} reverses to
                // {0x00, 0x00, 0xC0, 0x3F}, which is 1.5f and returns "1.5".
                if (byteArr.Count <= 4)
                {
                    while (byteArr.Count < 4)
                    {
                        byteArr.Add((byte)0);
                    }
                }

                // The value is rounded to decimalPoints places through decimal. A NaN, infinite or
                // out-of-range float is returned unrounded as float text.
                float floatValue = BitConverter.ToSingle(byteArr.ToArray(), 0);
                // Converting a NaN, an infinity or a magnitude at or above decimal.MaxValue to
                // decimal throws OverflowException, so these values skip the decimal path.
                if (float.IsNaN(floatValue) || float.IsInfinity(floatValue) || Math.Abs(floatValue) >= (float)decimal.MaxValue)
                {
                    return floatValue.ToString();
                }
                return Math.Round((decimal)floatValue, decimalPoints).ToString();
            }

            return null;
        }

        /// <summary>
        /// Gets the data bytes.
        /// </summary>
        /// <returns>The data bytes.</returns>
        /// <param name="raw">Raw.</param>
        /// <param name="start">Start.</param>
        /// <param name="length">Length.</param>
        public static byte[] GetDataBytes(byte[] raw, string start, string length)
        {
            // Null raw data, or an empty start or length, returns a new empty array.
            if (raw != null && string.IsNullOrEmpty(start) == false &&
               string.IsNullOrEmpty(length) == false)
            {
                int startPosition = 0;
                int len = 0;
                bool isValidLen = int.TryParse(length, out len);
                // The default result is sized from the parsed length. If length parses and start
                // does not, a zero-filled array of that length is returned; if length doesn't
                // parse, len stays 0 and the result is empty; a negative length throws when this
                // array is allocated.
                byte[] RequiredBytes = new byte[len];
                if (int.TryParse(start, out startPosition) && isValidLen)
                {
                    // Take clamps to the bytes that remain, and Skip past the end yields an empty
                    // result. With ten raw bytes, start "8" and length "5" give the bytes at 8 and
                    // 9; a negative start counts as 0.
                    if (len != 0)
                    {
                        RequiredBytes = raw.Skip(startPosition).Take(len).ToArray();
                    }
                    else
                    {
                        // A length of 0 returns the caller's own array, not a copy, so changes to
                        // the result also change raw.
                        RequiredBytes = raw;
                    }
                }

                return RequiredBytes;
            }

            return new byte[0];
        }

        /// <summary>
        /// Validats the response.
        /// </summary>
        /// <returns><c>true</c>, if response was validated, <c>false</c> otherwise.</returns>
        /// <param name="req">Req.</param>
        /// <param name="tscr">Tscr.</param>
        /// <param name="dataBytes">Data bytes.</param>
        /// <param name="CommandorFBKorMonitor">Comman dor fbk or monitor.</param>
        public static bool ValidateResponse(ServiceLibResponseData req, VSITestscript tscr, string dataBytes, string CommandorFBKorMonitor)
        {
            // Any path that doesn't set this to true returns false; no branch sets it back to
            // false.
            bool validResult = false;

            // Command responses pass only on the request's success flag, so this path needs only
            // req to be non-null. Every other kind ignores req and needs tscr, its
            // AcceptanceCriteria, CheckType and AcceptableValues to be non-null; the last branch
            // also needs dataBytes non-null.
            if (CommandorFBKorMonitor == "CMD")
            {
                if (req.IsResponseSuccess)
                {
                    validResult = true;
                }
            }
            else
            {
                // These hold the parsed tolerances and the reading. A range check passes only when
                // lower < value < upper, with both ends excluded: with 10 and 20, a reading of 15
                // passes and 10 or 20 fails.
                int lowerAcceptanceTolerance = 0;
                int upperAcceptanceTolerance = 0;
                int intAcceptableValue = 0;
                int intResult = 0;

                // CheckType is upper-cased and trimmed before it is compared with the constants,
                // so case and surrounding spaces in the script don't matter.
                if (tscr.AcceptanceCriteria.CheckType.ToUpper().Trim() == Constants.TYPE_COMP_DEC)
                {
                    // Entries are not trimmed, but int.TryParse accepts leading and trailing
                    // spaces, so "5, 7" matches readings of 5 and 7.
                    string[] checkList = tscr.AcceptanceCriteria.AcceptableValues.Split(',');
                    if (checkList.Length != 0)
                    {
                        for (int j = 0; j < checkList.Length; j++)
                        {
                            // A match stops the loop; a reading that doesn't parse as an int never
                            // matches exactly.
                            if (int.TryParse(checkList[j], out intAcceptableValue) && int.TryParse(dataBytes, out intResult) && intAcceptableValue == intResult)
                            {
                                validResult = true;
                                break;
                            }
                            else
                            {
                                // When an entry doesn't match, the reading is checked against the
                                // tolerance range. This check doesn't depend on the entry, and
                                // tolerances that don't parse as int skip it.
                                if (int.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && int.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && int.TryParse(dataBytes, out intAcceptableValue))
                                {
                                    if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                                    {
                                        validResult = true;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        if (int.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && int.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && int.TryParse(dataBytes, out intAcceptableValue))
                        {
                            if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                            {
                                validResult = true;
                            }
                        }

                    }
                }
                else if (tscr.AcceptanceCriteria.CheckType.ToUpper().Trim() == Constants.TYPE_COMP_FLOAT)
                {
                    string[] checkList = tscr.AcceptanceCriteria.AcceptableValues.Split(',');
                    if (checkList.Length != 0)
                    {
                        for (int j = 0; j < checkList.Length; j++)
                        {
                            // This compares the parsed numeric values of both strings.
                            if (double.TryParse(checkList[j], out double doubleAcceptableValue) && double.TryParse(dataBytes, out double doubleResult) && doubleAcceptableValue == doubleResult)
                            {
                                validResult = true;
                                break;
                            }
                            else
                            {
                                // The range fallback parses the tolerances and the reading as int,
                                // so a fractional reading such as "2.5" fails it and can pass only
                                // by an exact match.
                                if (int.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && int.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && int.TryParse(dataBytes, out intAcceptableValue))
                                {
                                    if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                                    {
                                        validResult = true;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        if (int.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && int.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && int.TryParse(dataBytes, out intAcceptableValue))
                        {
                            if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                            {
                                validResult = true;
                            }
                        }

                    }
                }
                else if (tscr.AcceptanceCriteria.CheckType.ToUpper().Trim() == Constants.TYPE_COMP_ASC)
                {
                    string[] checkList = tscr.AcceptanceCriteria.AcceptableValues.Split(',');
                    if (checkList.Length != 0)
                    {
                        for (int j = 0; j < checkList.Length; j++)
                        {
                            // Both strings are turned into the hex of their character codes before
                            // comparing, e.g. "OK" becomes "4F4B"; null becomes an empty string,
                            // so an empty entry in the list matches a null or empty reading.
                            if (AsciiToHex(checkList[j]) == AsciiToHex(dataBytes))
                            {
                                validResult = true;
                                break;
                            }
                            else
                            {
                                // The range check parses those hex strings as decimal ints. With
                                // tolerances "3" and "7" (hex "33" and "37"), a reading of "5"
                                // (hex "35") gives 33 < 35 < 37 and passes; a reading such as "J"
                                // gives "4A" and fails the parse.
                                if (int.TryParse(AsciiToHex(tscr.AcceptanceCriteria.LowerAcceptanceTolerance), out lowerAcceptanceTolerance) && int.TryParse(AsciiToHex(tscr.AcceptanceCriteria.UpperAcceptanceTolerance), out upperAcceptanceTolerance) && int.TryParse(AsciiToHex(dataBytes), out intAcceptableValue))
                                {
                                    if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                                    {
                                        validResult = true;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        if (int.TryParse(AsciiToHex(tscr.AcceptanceCriteria.LowerAcceptanceTolerance), out lowerAcceptanceTolerance) && int.TryParse(AsciiToHex(tscr.AcceptanceCriteria.UpperAcceptanceTolerance), out upperAcceptanceTolerance) && int.TryParse(AsciiToHex(dataBytes), out intAcceptableValue))
                        {
                            if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                            {
                                validResult = true;
                            }
                        }

                    }
                }
                else
                {
                    // Any other check type lower-cases both sides and tests exact membership.
                    // Entries are not trimmed, so the list "on, off" does not match a reading of
                    // "off".
                    string[] checkList = tscr.AcceptanceCriteria.AcceptableValues.ToLower().Split(',');
                    if (checkList.Contains(dataBytes.ToLower()))
                    {
                        validResult = true;
                    }
                    else
                    {
                        // With no match, the reading falls back to the same exclusive integer
                        // range as the branches above.
                        if (int.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && int.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && int.TryParse(dataBytes, out intAcceptableValue))
                        {
                            if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                            {
                                validResult = true;
                            }
                        }
                    }
                }
            }

            return validResult;
        }

        /// <summary>
        /// Validates the response.
        /// </summary>
        /// <returns><c>true</c>, if response was validated, <c>false</c> otherwise.</returns>
        /// <param name="tscr">Tscr.</param>
        /// <param name="dataBytes">Data bytes.</param>
        public static bool ValidateResponseForSuperNova(SuperNovaTestscript tscr, string dataBytes)
        {
            // The branch is chosen by the request variable's DataType, and a data type that
            // matches none of the branches returns false.
            bool validResult = false;
            if (tscr.RequestSpecificVariable.DataType.ToUpper().Trim() == Constants.TYPE_COMP_UINT8
                || tscr.RequestSpecificVariable.DataType.ToUpper().Trim() == Constants.TYPE_COMP_UINT16)
            {
                int lowerAcceptanceTolerance = 0;
                int upperAcceptanceTolerance = 0;
                int intAcceptableValue = 0;

                string[] checkList = tscr.AcceptanceCriteria.AcceptableValues.Split(',');
                if (checkList.Length != 0)
                {
                    // The reading must first equal one entry exactly, with case and spaces
                    // included, before the range fallback is tried: the list "5, 6" matches "5"
                    // but not "6".
                    validResult = CheckValueExistanceInArray(checkList, dataBytes);
                    if (!validResult)
                    {
                        if (int.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && int.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && int.TryParse(dataBytes, out intAcceptableValue))
                        {
                            if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                            {
                                validResult = true;
                            }
                        }
                    }
                }
                else
                {
                    if (int.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && int.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && int.TryParse(dataBytes, out intAcceptableValue))
                    {
                        if (lowerAcceptanceTolerance < intAcceptableValue && intAcceptableValue < upperAcceptanceTolerance)
                        {
                            validResult = true;
                        }
                    }

                }
            }
            else if (tscr.RequestSpecificVariable.DataType.ToUpper().Trim() == Constants.TYPE_COMP_DOUBLE)
            {
                // Double tolerances let fractional limits work: with limits 0.5 and 1.5, a reading
                // of "1.0" passes the range even though it isn't listed.
                double lowerAcceptanceTolerance = 0;
                double upperAcceptanceTolerance = 0;
                double doubleAcceptableValue = 0;

                string[] checkList = tscr.AcceptanceCriteria.AcceptableValues.Split(',');
                if (checkList.Length != 0)
                {
                    validResult = CheckValueExistanceInArray(checkList, dataBytes);
                    if (!validResult)
                    {
                        if (double.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && double.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && double.TryParse(dataBytes, out doubleAcceptableValue))
                        {
                            if (lowerAcceptanceTolerance < doubleAcceptableValue && doubleAcceptableValue < upperAcceptanceTolerance)
                            {
                                validResult = true;
                            }
                        }
                    }
                }
                else
                {
                    if (double.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out lowerAcceptanceTolerance) && double.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out upperAcceptanceTolerance) && double.TryParse(dataBytes, out doubleAcceptableValue))
                    {
                        if (lowerAcceptanceTolerance < doubleAcceptableValue && doubleAcceptableValue < upperAcceptanceTolerance)
                        {
                            validResult = true;
                        }
                    }

                }
            }

            else if (tscr.RequestSpecificVariable.DataType.ToUpper().Trim() == Constants.TYPE_COMP_BYTE)
            {
                byte byteLowerAcceptanceTolerance = 0;
                byte byteUpperAcceptanceTolerance = 0;
                byte byteAcceptableValue = 0;

                string[] checkList = tscr.AcceptanceCriteria.AcceptableValues.Split(',');
                if (checkList.Length != 0)
                {
                    validResult = CheckValueExistanceInArray(checkList, dataBytes);
                    if (!validResult)
                    {
                        // Byte parsing limits every value to 0..255; a tolerance or reading
                        // outside that range, negative ones included, fails TryParse and skips the
                        // range check.
                        if (byte.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out byteLowerAcceptanceTolerance) && byte.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out byteUpperAcceptanceTolerance) && byte.TryParse(dataBytes, out byteAcceptableValue))
                        {
                            if (byteLowerAcceptanceTolerance < byteAcceptableValue && byteAcceptableValue < byteUpperAcceptanceTolerance)
                            {
                                validResult = true;
                            }
                        }
                    }
                }
                else
                {
                    if (byte.TryParse(tscr.AcceptanceCriteria.LowerAcceptanceTolerance, out byteLowerAcceptanceTolerance) && byte.TryParse(tscr.AcceptanceCriteria.UpperAcceptanceTolerance, out byteUpperAcceptanceTolerance) && byte.TryParse(dataBytes, out byteAcceptableValue))
                    {
                        if (byteLowerAcceptanceTolerance < byteAcceptableValue && byteAcceptableValue < byteUpperAcceptanceTolerance)
                        {
                            validResult = true;
                        }
                    }
                }
            }
            return validResult;
        }

        /// <summary>
        /// Ascii to hex.
        /// </summary>
        /// <returns>The to hex.</returns>
        /// <param name="asciiString">Ascii string.</param>
        private static string AsciiToHex(string asciiString)
        {
            StringBuilder sb = new StringBuilder();
            if (asciiString != null)
            {
                foreach (char letter in asciiString)
                {
                    // Each character code is written in uppercase hex with no padding, so "AB"
                    // gives "4142" but a newline gives just "A".
                    sb.Append(Convert.ToInt32(letter).ToString("X"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Determines whether this instance is all digits the specified s.
        /// </summary>
        /// <returns><c>true</c> if this instance is all digits the specified s; otherwise, <c>false</c>.</returns>
        /// <param name="s">S.</param>
        public static bool IsAllDigits(string s)
        {
            // An empty string returns true, and null throws when it is enumerated. char.IsDigit
            // also accepts Unicode decimal digits outside 0-9.
            foreach (char c in s)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Convert the Integer to Byte.
        /// </summary>
        /// <returns>The byte.</returns>
        /// <param name="value">Value. intput in the range of 0 to 255</param>
        public static byte ConvertInt2Byte(int value)
        {
            // Out-of-range input such as 256 or -1 is logged and yields 0, the same result as a
            // real 0.
            try
            {
                return Convert.ToByte(value);
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError(" Error in Convert2Byte - Convertion value : " + value, ex);
            }

            return 0;
        }

        /// <summary>
        /// Convert String to Int
        /// </summary>
        /// <returns>The int.</returns>
        /// <param name="value">Value.</param>
        public static int ConvertString2Int(string value)
        {
            try
            {
                // Only non-empty runs of digits are converted: "42" gives 42; "-5", "4.2" and ""
                // give -1; and "99999999999" overflows, is logged and also gives -1.
                if (!string.IsNullOrEmpty(value) && System.Text.RegularExpressions.Regex.IsMatch(value, "^\\d+$"))
                {
                    return Convert.ToInt32(value);
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError(" Error in Convert2Byte - Convertion value : " + value, ex);
            }

            return -1;
        }

        /// <summary>
        /// Convert string to byte array
        /// </summary>
        /// <returns>byte array</returns>
        /// <param name="value">string value.</param>
        public static byte[] ConvertString2ByteArray(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Null or empty input returns a new empty array; other text is encoded as
                    // UTF-8, so "é" becomes two bytes.
                    return Encoding.UTF8.GetBytes(value);
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError(" Error in Convert2Byte - Convertion value : " + value, ex);
            }

            return new byte[0];
        }

        /// <summary>
        /// Get the Default time to wait for the ValidationCheck.
        /// </summary>
        /// <returns>The default time.</returns>
        /// <param name="value">Value.</param>
        public static int GetDefaultTime(string value)
        {
            try
            {
                // Null or empty input, and any text that fails to convert, give the default of 2.
                if (string.IsNullOrEmpty(value))
                {
                    return 2;
                }

                return Convert.ToInt32(Math.Ceiling(Convert.ToDouble(value)));
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError(" Error in GetDefaultTime - Convertion value : " + value, ex);
            }

            return 2;
        }

        /// <summary>
        /// Checks the value existance in array.
        /// </summary>
        /// <returns><c>true</c>, if value existance in array was checked, <c>false</c> otherwise.</returns>
        /// <param name="arrayList">Array list.</param>
        /// <param name="result">Result.</param>
        public static bool CheckValueExistanceInArray(string[] arrayList, string result)
        {
            // The comparison is exact and case-sensitive; a null array makes Array.Exists throw
            // ArgumentNullException, which is not caught here.
            if (Array.Exists(arrayList, element => element == result))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Convert the stream content to the string.
        /// </summary>
        /// <returns>The stream2 string.</returns>
        /// <param name="streamContent">Stream content.</param>
        public static string ConvertStream2String(Stream streamContent)
        {
            try
            {
                // A null stream throws here; the catch below logs it, and the method returns an
                // empty string.
                if (streamContent.CanRead)
                {
                    // Length throws NotSupportedException on a stream that can't seek, so such a
                    // stream is logged and also returns empty.
                    if (streamContent.Length > 0)
                    {
                        // Disposing the StreamReader also closes streamContent, so the caller
                        // can't use the stream afterwards; reading starts at the stream's current
                        // position.
                        using (var strm = new StreamReader(streamContent))
                        {
                            return strm.ReadToEnd();
                        }
                    }
                    else
                    {
                        // Returning empty if stream is empty, to avoid possible errors.
                        return string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and then falls through to the empty string, so an empty
                // result doesn't show whether reading failed.
                AppFactory.Resolve<ILoggerService>().LogError("DiagUtil.ConvertStream2String()", ex);
            }

            return string.Empty;
        }
    }
}
