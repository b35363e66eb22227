/*
 * Chained interfaces for setting how channels are output: each step returns the next interface, so
 * serial and then CAN flags must be set before choosing another module or channel or committing
 * with Update or UpdateAsync. IReadWrite is where a chain can start, and it also reads logged
 * channels per module record.
 */
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.FluentApi
{
    public interface ISendOverSerial
    {
        ISendOverCan SetSendOverSerialTo(bool isEnabled);

    }
    public interface ISendOverCan
    {
        IModuleOrChannelOrUpdate SetSendOverCanTo(bool isEnabled);
    }
    public interface IModuleOrChannelOrUpdate
    {
        /// <summary>
        /// Module leads to IChannel, which offers only Channel, so a module must be followed by a
        /// channel choice.
        /// </summary>
        IChannel Module(VbbFile.RecordId identifier);
        ISendOverSerial Channel(int index);
        bool Update();
        Task<bool> UpdateAsync();
    }
    public interface IChannel
    {
        ISendOverSerial Channel(int index);
    }

    public interface IReadWrite
    {

        IChannel Module(RecordId identifier);

        /// <summary>
        /// One entry per module record, each holding three header values and a channel list with
        /// index, name, standard name and flags.
        /// </summary>
        Dictionary<RecordId, (ushort pdfid,int id, Version, List<(int chindex,string chName,string stndChName,bool sentOverSrl,bool sntOnCan, bool srlCon)> ch)> GetAllLoggedChannels();


        Task<Dictionary<RecordId, (ushort pdfid, int id, Version, List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)> ch)>> GetAllLoggedChannelsAsync();
    }
}
