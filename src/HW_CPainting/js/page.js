// 分页：以 page=n 重新打开当前地址，其它参数不变
function changeURLArg(n) {
    var url = new URL(location.href);
    url.searchParams.set('page', n);
    location.href = url.href;
}
