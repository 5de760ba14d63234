using System.Windows;

namespace RenreRel;

public partial class App : Application { }
