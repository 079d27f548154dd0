/*
 * String names used by the UI: the application name, the module path, the main page link, two
 * frame names, and the flash tab parameter with its tab values.
 */
using System;


namespace BrileRix.Products.Deved.Ui.Common
{

public abstract class DevedConstants_Constants {
  public const System.String APP_NAME = "apexpress";
  public const System.String APP_MODULE_PATH = "/ui";
  /// <summary>
  /// Static readonly, so it is evaluated at type initialization, giving "/ui/main.xhtml".
  /// </summary>
  public static readonly System.String PAGE_LINK = APP_MODULE_PATH + "/main.xhtml";
  public const System.String FRAME_PERFORMANCE = "performance";
  public const System.String FRAME_MESSAGES = "messages";
  public const System.String FLASH_TAB_PARAM = "flashTab";
  public const System.String FLASH_TAB_5MINUTES = "5Minutes";
  public const System.String FLASH_TAB_1HOUR = "1Hour";
  public const System.String FLASH_TAB_60HOUR = "60Hour";
}
}
