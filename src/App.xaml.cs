using System.Windows;
using Application = System.Windows.Application;

namespace RenreRel;

public partial class App : Application { }
