using TaleWorlds.Library;

namespace Fourberie
{

public partial class CriminalVM : ViewModel
{
	}
}
