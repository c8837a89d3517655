// Stand-in for CS_SSAPI, the outside device API library, which can't be had here.
// FileHandler imports its namespace but calls nothing in it, so the namespace is all it declares.
namespace CS_SSAPI
{
}
