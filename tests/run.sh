# Starts the program as `make run` does and posts to the page as the SMS gateway does.
db=$(mktemp -u /tmp/reg-XXXXXX.db)
setsid make -s run DB=$db > $db.log 2>&1 &
pid=$!
key=$(sed -n 's/.*"SMS_KEY" connectionString="\([^"]*\)".*/\1/p' src/Web.config)
phone=13812345678
passed=0
failed=0

post()
{
    curl -s -m 60 -d "$1" http://127.0.0.1:8080/Reg.aspx
}

row()
{
    python3 -c "import sqlite3; print('|'.join(sqlite3.connect('$db').execute('SELECT * FROM users').fetchone()))"
}

check()
{
    if [ "$2" = "$3" ]
    then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        echo "FAIL $1: got '$2', expected '$3'"
    fi
}

for i in $(seq 60)
do
    [ "$(post smskey=)" = 2 ] && break
    sleep 1
done
grsb=$(printf 5678li3456 | md5sum | cut -c1-32)
check "new phone" "$(post "smskey=$key&phone=$phone&message=li") $(row)" "1 $phone|li3456|5678|$grsb"
check "new password" "$(post "smskey=$key&phone=$phone&message=li%23newpass") $(row)" "11 $phone|li3456|newpass|$grsb"
check "known phone" "$(post "smskey=$key&phone=$phone&message=wang") $(row)" "8 $phone|li3456|newpass|$grsb"
check "refusals" "$(post "smskey=bad&phone=$phone&message=li") $(post "phone=$phone&message=li") $(post "smskey=$key&message=li") $(post "smskey=$key&phone=$phone")" "2 2 0 10"
kill -- -$pid
rm -f $db $db.log
echo "$passed passed, $failed failed"
[ $failed = 0 ]
