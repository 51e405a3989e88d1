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
    private static ConcurrentDictionary<string, PluginAgency> s_agencies = new ConcurrentDictionary<string, PluginAgency>();
  }
}
