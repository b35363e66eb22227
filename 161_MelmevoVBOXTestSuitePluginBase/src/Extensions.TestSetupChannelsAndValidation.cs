/*
 * Collects the channels referenced by a test setup's conditions, and reads validation results
 * whose descriptions begin with "Validation error". GetChannelsAssociated merges each condition's
 * channel list into one list without duplicates. IsChannelValidationFailed checks whether such a
 * description mentions a given channel, using the key format that matches the session type.
 * GetValidationFailedChannelNames parses the comma-separated names after the prefix into keys
 * without context. Both validation helpers rely on the same description prefix, so a change to
 * that format affects both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.Video;

namespace Melmevo.VBOXTestSuite.PluginBase;

public static partial class Extensions
{
    /// <summary>
    /// Returns the channels of every condition, merged in the order listed below. Duplicates, as
    /// judged by MelmevoChannelComparer, are dropped and the first occurrence is kept. Null
    /// conditions are skipped.
    /// </summary>
    public static List<MelmevoChannel> GetChannelsAssociated(this TestSetup testSetup)
    {
        var channels = new List<MelmevoChannel>();

        var melmevoChannelComparer = new MelmevoChannelComparer();

        var channelsAssociated = testSetup.PreStartCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            // Union also drops duplicates within the incoming list itself. Converting back to a
            // list after each step keeps the earlier conditions' channels at the front.
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.StartCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.ResetCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.PreEndCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.EndCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.ValidationCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.TestEndValidationCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.TestStartValidationCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        // Like the other conditions, this one is skipped when it is null.
        channelsAssociated = testSetup.TestPrimedNotRunningValidationCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        channelsAssociated = testSetup.SoftResetCondition?.GetChannelsAssociated();
        if (channelsAssociated != null)
        {
            channels = channels.Union(channelsAssociated, melmevoChannelComparer).ToList();
        }

        return channels;
    }

    /// <summary>
    /// Delegates to the MelmevoChannel overload using the wrapped channel.
    /// </summary>
    public static bool IsChannelValidationFailed(this ValidationResult result, ChannelInfo channel, SessionBase session)
    {
        return result.IsChannelValidationFailed(channel.Channel, session);
    }

    /// <summary>
    /// Returns true when a "Validation error" description mentions the channel's key, either with
    /// or without its context. Descriptions without the prefix always give false.
    /// </summary>
    public static bool IsChannelValidationFailed(this ValidationResult result, MelmevoChannel channel, SessionBase session)
    {
        // The prefix check ignores case, so "validation error" also matches. The second test
        // accepts a description with or without the colon.
        if (result.Description.StartsWith("Validation error :", StringComparison.OrdinalIgnoreCase)
            || result.Description.StartsWith("Validation error", StringComparison.OrdinalIgnoreCase))
        {
            // Vbb sessions report channels by their Vbb key and other sessions by the plain key,
            // so the substring searched for depends on the session type. Contains is a
            // case-sensitive ordinal match.
            var isChannelMissingFromFile = session is VbbSession
                ? result.Description.Contains(channel.GetVbbChannelKey())
                : result.Description.Contains(channel.GetKey());

            if (isChannelMissingFromFile) { return isChannelMissingFromFile; }

            // Fallback: the description may name the channel without its context, so the search is
            // repeated with the context removed.
            var bareChannel = channel.GetChannelWithoutContext();
            isChannelMissingFromFile = session is VbbSession
                ? result.Description.Contains(bareChannel.GetVbbChannelKey())
                : result.Description.Contains(bareChannel.GetKey());

            return isChannelMissingFromFile;
        }

        return false;
    }

    public static List<string> GetValidationFailedChannelNames(this ValidationResult result)
    {
        var channelName = string.Empty;
        // The form with the colon is tested first so that the colon is removed as well. If the
        // shorter prefix were tried first, ":" would stay at the front of the first name. Example:
        // "Validation error :A,B" becomes "A,B".
        if (result.Description.StartsWith("Validation error :", StringComparison.OrdinalIgnoreCase))
        {
            channelName = result.Description.Replace("Validation error :", string.Empty).Trim();
        }
        else if (result.Description.StartsWith("Validation error", StringComparison.OrdinalIgnoreCase))
        {
            channelName = result.Description.Replace("Validation error", string.Empty).Trim();
        }

        // An empty remainder, or a description without the prefix, gives an empty list rather than
        // a list holding one empty name.
        var channels = (string.IsNullOrEmpty(channelName) ? [] : channelName.Split(',').ToList());

        // Each name is wrapped in a MelmevoChannel with 0 as its second argument. Its context is
        // stripped so the key matches the bare-channel form that IsChannelValidationFailed falls
        // back to.
        return channels.Select(c => new MelmevoChannel(c, 0).GetChannelWithoutContext().GetKey()).ToList();
    }

}
