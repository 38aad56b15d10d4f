public static class StaticSetting
{
 // The level select scene.
 public static string selectLevelName = "SelectLevel";
}
