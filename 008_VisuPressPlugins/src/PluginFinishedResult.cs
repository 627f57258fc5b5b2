/*
 * Immutable pair of a success flag and JSON text. default(PluginFinishedResult) has SuccessResult
 * false and JsonResult null.
 */
namespace VisuPressPlugins
{

    public struct PluginFinishedResult
    {
        public PluginFinishedResult(bool bSuccessResult, string strJsonResult)
        {
            this.SuccessResult = bSuccessResult;
            this.JsonResult = strJsonResult;
        }

        public bool SuccessResult { get; private set; }

        public string JsonResult { get; private set; }
    }
}
