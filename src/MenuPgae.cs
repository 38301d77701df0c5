/// <summary>
/// 菜单当前所在的页面（Menu._currentMenuPage）。
/// </summary>
public enum MenuPgae
{
    CompanyInfo,   //公司介绍
    MenuMain,      //我的方案
    SystemProject  //系统方案
}
