// Stand-in for the program's WPF splash screen: WPF does not run here, so it is a plain class.
namespace Lordaren.Progs.GestIpg.Wpf.Views;

public class SplashScreenWpf2013;
