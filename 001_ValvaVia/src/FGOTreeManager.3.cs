public partial class FGOTreeManager
{
}
