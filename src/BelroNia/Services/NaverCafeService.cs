/*
 * Empty service class that AddNaverCafe registers as transient.
 */
namespace BelroNia.Services;

public class NaverCafeService
{
}
