/*
 * Turns raw API replies, a success flag plus a payload whose first byte is a ResponseCode, into
 * typed results for media commands: a working-directory path, a bare status, or a list of
 * MediaEntry items. Too-short payloads give (false, code 0, empty value). Entry lists pass through
 * When(ResponseIsOk) into an Option; GetAllMediaEntries unwraps it, and ExtractMediaEntry walks
 * the length-prefixed records.
 */
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melmevo.Comms.Serial
{
    public static class ApiMediaExtensions
    {
        internal static (bool,ResponseCode,string) WorkingDirectory(this (bool,List<byte>) response)
        {
            if (response.Item1 && response.Item2.Count >= 1)
            {
                if (response.Item2[0] == (byte)ResponseCode.RspOK)
                {
                    // The path must start and end with a backslash after the status byte, or the
                    // OK reply falls through to the failure return; for example [OK,'\\','a','\\']
                    // decodes to "\a\" and trims to "a".
                    if (response.Item2.Count >= 2 && response.Item2[1] == '\\' && response.Item2.Last() == '\\')
                    {
                        string workingPath = Encoding.GetEncoding(1252).GetString(response.Item2.Skip(1).ToArray());
                        workingPath = workingPath.Trim('\\');
                        return (response.Item1, (ResponseCode)response.Item2[0], workingPath);
                    }
                }
                else
                {
                    // A non-OK code keeps the caller's flag and gives an empty path.
                    return (response.Item1, (ResponseCode)response.Item2[0], "");
                }
            }
            return (false, (ResponseCode)0x00, "");
        }

        internal static (bool, ResponseCode) CheckMedia(this (bool, List<byte>) response)
        {
            // A status reply must be exactly one byte; any other length, including empty, is
            // reported as failure with code 0.
            return response.Item2.Count == 1 ?
                (response.Item1, (ResponseCode)response.Item2[0]) :
                (false, (ResponseCode)0x00);
        }

        internal static (bool, ResponseCode, List<MediaEntry>) MediaEntries(this (bool, List<byte>) response)
        {
            List<MediaEntry> result = new List<MediaEntry>();
            // The same list object is passed to every MediaEntry and then grows by that entry's
            // DisplayName.
            List<string> currentDirs = new List<string>();

            if (response.Item2.Count >= 1)
            {
                // A non-OK reply becomes None here, so no entries are yielded and the list comes
                // back empty with the reply's code.
                var responses = response
                    .When(ApiExtensions.ResponseIsOk)
                    .GetAllMediaEntries();

                foreach (var item in responses)
                {
                    result.Add(new MediaEntry(
                        Encoding.GetEncoding(1252).GetString(item.fileNameBytes.ToArray()),
                        item.otherBytes,
                        currentDirs
                        ));
                    currentDirs.Add(result.Last().DisplayName);
                }
                return (response.Item1, (ResponseCode)response.Item2[0], result);
            }
            return (false, (ResponseCode)0x00, result);
        }

        static IEnumerable<(List<byte> fileNameBytes, List<byte> otherBytes)> GetAllMediaEntries(this Option<(bool, List<byte>)> option)
        {
            if(option is Some<(bool,List<byte>)> some)
            {
                var (isOk, respBytes) = ((bool, List<byte>))some;
                if (isOk)
                {
                    foreach(var mediaEntry in respBytes.Skip(1).ToList().ExtractMediaEntry())
                    {
                        yield return mediaEntry;
                    }
                }
            }
        }

        static IEnumerable<(List<byte> fileNameBytes, List<byte> otherBytes)> ExtractMediaEntry(this IList<byte> @this)
        {
            // Each record is a length byte L, then L name bytes, then 5 more bytes (L+6 in all),
            // and a trailing partial record is ignored; for example [3,'a','b','c',b1..b5] yields
            // the name "abc" and b1..b5, then index becomes 9 and the loop stops.
            for (int index = 0; index < @this.Count && index + @this[index] + 1 + 2 + 2 < @this.Count; )
            {
                yield return (@this.Skip(index + 1).Take(@this[index]).ToList(), @this.Skip(index + 1 + @this[index]).Take(5).ToList());
                index += @this[index] + 1 + 1 + 2 + 2;
            }
        }
    }
}
