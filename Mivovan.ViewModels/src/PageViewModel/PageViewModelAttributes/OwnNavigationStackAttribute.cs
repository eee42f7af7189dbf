using System;

namespace Mivovan.ViewModels.PageViewModel.PageViewModelAttributes
{
	/// <summary>
	/// Говорит о том, что у страницы есть свой стэк навигации.
	/// </summary>
	public class OwnNavigationStackAttribute : Attribute
    {

    }
}
