using System;
using System.Collections.Concurrent;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  Host for plugins. 
  ///</summary>
  ///<remarks>
  ///  Holds a collection of <see cref="PluginAgency"/> instances, indexed by a unique string key.
  ///</remarks>
  public static class PluginHost
  {
    /// <summary>
    /// Keyed by the plugin pipe name. A second start with the same name replaces the stored agency.
    /// </summary>
    private static ConcurrentDictionary<string, PluginAgency> s_agencies = new ConcurrentDictionary<string, PluginAgency>();

    ///<summary>
    ///  Starts the plugin that the host describes and connects it to the host's pipes.
    ///</summary>
    ///<param name="pluginInfoJson">The host's <see cref="PluginInfo"/> as JSON: plugin assembly path, pipe names and framework version.</param>
    ///<returns>The <see cref="PluginInfo"/> answer as JSON: status, agreed framework version and plugin declaration, or the error details.</returns>
    public static string Start(string pluginInfoJson)
    {
      // Parsed outside the try, so malformed JSON throws to the caller instead of producing an
      // error answer.
      PluginInfo pluginInfo = PluginInfo.FromJson(pluginInfoJson);
      try
      {
        var agency = new PluginAgency(pluginInfo);
        s_agencies[pluginInfo.PluginPipeName] = agency;
        // The entry is removed when the agency's read loop ends.
        agency.Start(() => s_agencies.TryRemove(pluginInfo.PluginPipeName, out _));
        pluginInfo.Status = "Okay";
        pluginInfo.FrameworkVersion = DeviceFactory.AgreedFrameworkVersion;
        pluginInfo.PluginDeclaration = agency.Factory.GetType().FullName;
      }
      catch (Exception ex)
      {
        // Failures while loading, connecting or starting the factory are returned in the answer
        // instead of thrown. Only the exception message is kept.
        pluginInfo.Status = "Error";
        pluginInfo.Details = ex.Message;
      }
      return pluginInfo.ToJson();
    }
  }
}
